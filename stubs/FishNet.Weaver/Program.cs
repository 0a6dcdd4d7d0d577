// Stand-in for FishNet's code generation: a build step that routes the game's RPC calls through the FishNet stand-in.
using System;
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;

/// <summary>
/// `FishNet.Weaver ASSEMBLY [DIR;DIR...]` rewrites, in place, each [ServerRpc], [ObserversRpc] and
/// [TargetRpc] method of ASSEMBLY so that it starts with
/// <c>if (!RouteRpc(kind, "Name", new object[] { args })) return;</c>. NetworkBehaviour.RouteRpc
/// sends a call where the RPC runs and says no; when the stand-in delivers the call there, it says
/// yes and the method's own body runs. The DIRs help find the assemblies the game references.
/// </summary>
public static class Program
{
    private const string BaseType = "FishNet.Object.NetworkBehaviour";
    private const string RouteMethod = "RouteRpc";

    /// <summary>The RPC attributes, in the order of the kind number RouteRpc takes.</summary>
    private static readonly string[] Kinds =
    {
        "FishNet.Object.ServerRpcAttribute",
        "FishNet.Object.ObserversRpcAttribute",
        "FishNet.Object.TargetRpcAttribute"
    };

    public static int Main(string[] args)
    {
        if (args.Length < 1 || !File.Exists(args[0]))
        {
            Console.Error.WriteLine("usage: FishNet.Weaver ASSEMBLY [DIR;DIR...]");
            return 2;
        }

        string path = Path.GetFullPath(args[0]);
        DefaultAssemblyResolver resolver = new DefaultAssemblyResolver();
        resolver.AddSearchDirectory(Path.GetDirectoryName(path));
        foreach (string dir in args.Skip(1).SelectMany(a => a.Split(';', StringSplitOptions.RemoveEmptyEntries)).Distinct())
        {
            if (Directory.Exists(dir))
            {
                resolver.AddSearchDirectory(dir);
            }
        }

        bool symbols = File.Exists(Path.ChangeExtension(path, ".pdb"));
        ReaderParameters reading = new ReaderParameters { ReadWrite = true, AssemblyResolver = resolver, ReadSymbols = symbols };
        int routed;
        int failed;
        using (ModuleDefinition module = ModuleDefinition.ReadModule(path, reading))
        {
            (routed, failed) = Weave(module);
            if (failed == 0 && routed > 0)
            {
                module.Write(new WriterParameters { WriteSymbols = symbols });
            }
        }

        resolver.Dispose();
        Console.WriteLine($"FishNet.Weaver: {routed} RPC method(s) routed in {Path.GetFileName(path)}.");
        return failed == 0 ? 0 : 1;
    }

    /// <summary>Routes every RPC method not routed yet (a second run changes nothing).</summary>
    private static (int routed, int failed) Weave(ModuleDefinition module)
    {
        int routed = 0;
        int failed = 0;
        foreach (TypeDefinition type in module.GetTypes())
        {
            foreach (MethodDefinition method in type.Methods)
            {
                int kind = Array.FindIndex(Kinds, k => method.CustomAttributes.Any(a => a.AttributeType.FullName == k));
                if (kind < 0 || !method.HasBody || IsRouted(method))
                {
                    continue;
                }

                TypeReference networkBehaviour = FindNetworkBehaviour(type);
                string problem = networkBehaviour == null ? "its class is not a NetworkBehaviour"
                    : method.IsStatic || method.ReturnType.MetadataType != MetadataType.Void ? "it is not a void instance method"
                    : method.Parameters.Any(p => p.ParameterType.IsByReference) ? "it has a ref or out parameter"
                    : kind == 2 && (method.Parameters.Count == 0 || method.Parameters[0].ParameterType.FullName != "FishNet.Connection.NetworkConnection")
                        ? "a TargetRpc takes the target NetworkConnection first"
                    : null;
                if (problem != null)
                {
                    Console.Error.WriteLine($"{module.FileName}: error FNW001: RPC {type.FullName}.{method.Name} cannot be routed: {problem}.");
                    failed++;
                    continue;
                }

                MethodReference route = new MethodReference(RouteMethod, module.TypeSystem.Boolean, module.ImportReference(networkBehaviour))
                {
                    HasThis = true
                };
                route.Parameters.Add(new ParameterDefinition(module.TypeSystem.Int32));
                route.Parameters.Add(new ParameterDefinition(module.TypeSystem.String));
                route.Parameters.Add(new ParameterDefinition(new ArrayType(module.TypeSystem.Object)));
                InsertPrologue(method, kind, route);
                routed++;
            }
        }

        return (routed, failed);
    }

    /// <summary>The NetworkBehaviour reference in the class's base chain, or null.</summary>
    private static TypeReference FindNetworkBehaviour(TypeDefinition type)
    {
        TypeReference current = type.BaseType;
        while (current != null)
        {
            if (current.FullName == BaseType)
            {
                return current;
            }

            current = current.Resolve()?.BaseType;
        }

        return null;
    }

    private static bool IsRouted(MethodDefinition method)
    {
        return method.Body.Instructions.Any(i =>
            i.OpCode == OpCodes.Call && i.Operand is MethodReference m && m.Name == RouteMethod && m.DeclaringType.FullName == BaseType);
    }

    /// <summary>
    /// Puts before the body: this.RouteRpc(kind, name, new object[] { each argument, boxed }),
    /// then a return when it says no.
    /// </summary>
    private static void InsertPrologue(MethodDefinition method, int kind, MethodReference route)
    {
        ILProcessor il = method.Body.GetILProcessor();
        Instruction body = method.Body.Instructions[0];
        void Emit(Instruction instruction) => il.InsertBefore(body, instruction);

        Emit(il.Create(OpCodes.Ldarg_0));
        Emit(il.Create(OpCodes.Ldc_I4, kind));
        Emit(il.Create(OpCodes.Ldstr, method.Name));
        Emit(il.Create(OpCodes.Ldc_I4, method.Parameters.Count));
        Emit(il.Create(OpCodes.Newarr, method.Module.TypeSystem.Object));
        for (int i = 0; i < method.Parameters.Count; i++)
        {
            ParameterDefinition parameter = method.Parameters[i];
            Emit(il.Create(OpCodes.Dup));
            Emit(il.Create(OpCodes.Ldc_I4, i));
            Emit(il.Create(OpCodes.Ldarg, parameter));
            if (parameter.ParameterType.IsValueType || parameter.ParameterType.IsGenericParameter)
            {
                Emit(il.Create(OpCodes.Box, parameter.ParameterType));
            }

            Emit(il.Create(OpCodes.Stelem_Ref));
        }

        Emit(il.Create(OpCodes.Call, route));
        Emit(il.Create(OpCodes.Brtrue, body));
        Emit(il.Create(OpCodes.Ret));
    }
}
