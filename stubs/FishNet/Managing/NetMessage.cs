// Stand-in for FishNet's wire format: the JSON messages its managers send through the transport.
using System;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using FishNet.Connection;
using UnityEngine;

namespace FishNet.Managing
{
    /// <summary>One message between server and client; which fields are used depends on Kind.</summary>
    internal sealed class NetMessage
    {
        internal const string Welcome = "welcome";
        internal const string Scenes = "scenes";
        internal const string Spawn = "spawn";
        internal const string Despawn = "despawn";
        internal const string Sync = "sync";
        internal const string Rpc = "rpc";
        internal const string Broadcast = "broadcast";
        internal const string PoseKind = "pose";

        public string Kind;

        /// <summary>Client id (welcome) or object id.</summary>
        public int Id;

        /// <summary>Owner's client id (spawn).</summary>
        public int Owner = -1;

        /// <summary>The server's start, its tick 0: UTC in DateTime ticks (welcome).</summary>
        public long Start;

        /// <summary>Index of the NetworkBehaviour on its object (sync, rpc).</summary>
        public int Behaviour;

        /// <summary>Index of the sync type on its behaviour (sync).</summary>
        public int Index;

        /// <summary>Object name (spawn), RPC method, broadcast type, preferred active scene.</summary>
        public string Name;

        /// <summary>A value: SyncVar value, broadcast payload.</summary>
        public string Data;

        /// <summary>Component types (spawn), RPC arguments, scene names.</summary>
        public string[] Items;

        /// <summary>Position x, y, z and rotation x, y, z, w (spawn, pose).</summary>
        public float[] Pose;

        /// <summary>Each behaviour's sync type values (spawn).</summary>
        public string[][] SyncValues;

        internal static float[] PoseOf(Transform transform)
        {
            Vector3 p = transform.position;
            Quaternion r = transform.rotation;
            return new[] { p.x, p.y, p.z, r.x, r.y, r.z, r.w };
        }

        internal static Vector3 PositionOf(float[] pose)
        {
            return new Vector3(pose[0], pose[1], pose[2]);
        }

        internal static Quaternion RotationOf(float[] pose)
        {
            return new Quaternion(pose[3], pose[4], pose[5], pose[6]);
        }
    }

    /// <summary>JSON of messages and values: public fields only, as Unity serializes.</summary>
    internal static class NetJson
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            IncludeFields = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { DropProperties } }
        };

        /// <summary>Properties (Vector3.normalized and the like) are computed, not state: only fields travel.</summary>
        private static void DropProperties(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object)
            {
                return;
            }

            for (int i = info.Properties.Count - 1; i >= 0; i--)
            {
                if (info.Properties[i].AttributeProvider is PropertyInfo)
                {
                    info.Properties.RemoveAt(i);
                }
            }
        }

        internal static string Write(object value, Type type)
        {
            // A connection travels as its client id; the receiver puts its own in its place.
            if (typeof(NetworkConnection).IsAssignableFrom(type))
            {
                return (value is NetworkConnection connection ? connection.ClientId : -1).ToString();
            }

            return JsonSerializer.Serialize(value, type, Options);
        }

        internal static object Read(string json, Type type)
        {
            return JsonSerializer.Deserialize(json, type, Options);
        }

        internal static byte[] Encode(NetMessage message)
        {
            return Encoding.UTF8.GetBytes(JsonSerializer.Serialize(message, Options));
        }

        internal static NetMessage Decode(byte[] data)
        {
            return JsonSerializer.Deserialize<NetMessage>(Encoding.UTF8.GetString(data), Options);
        }

        /// <summary>A type by the name TypeName gave it.</summary>
        internal static Type FindType(string name)
        {
            return Type.GetType(name);
        }

        /// <summary>Full name and assembly name: enough to find the type again in the other process.</summary>
        internal static string TypeName(Type type)
        {
            return type.FullName + ", " + type.Assembly.GetName().Name;
        }
    }
}
