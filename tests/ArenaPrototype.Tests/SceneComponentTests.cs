using FishNet.Object;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>Components that only a scene or prefab holds, added as the scene adds them, in the booted engine.</summary>
public class SceneComponentTests
{
    /// <summary>A plain ground box with its top at y = 0 on the Default layer.</summary>
    static void Ground()
    {
        var ground = GameObject.CreatePrimitive(PrimitiveType.Cube);
        ground.transform.position = new Vector3(0f, -0.5f, 0f);
        ground.transform.localScale = new Vector3(500f, 1f, 500f);
    }

    [Fact]
    public void ColosseumSetup_SeatsTheModel_AndTheProxyCollidersFollowTheLocalPlayer()
    {
        TestGame.Boot();
        Ground();
        // The missing art: a blank model 100 wide and 20 high whose base sits 2 below the ground,
        // with the MeshCollider an imported model brings.
        var colosseum = new GameObject("Colosseum");
        colosseum.transform.position = new Vector3(0f, -2f, 0f);
        var model = GameObject.CreatePrimitive(PrimitiveType.Cube);
        Object.DestroyImmediate(model.GetComponent<BoxCollider>());
        model.AddComponent<MeshCollider>().sharedMesh = model.GetComponent<MeshFilter>().sharedMesh;
        model.transform.SetParent(colosseum.transform, false);
        model.transform.localPosition = new Vector3(0f, 10f, 0f);
        model.transform.localScale = new Vector3(100f, 20f, 100f);
        colosseum.AddComponent<ColosseumHubSetup>();

        TestGame.Frames(2);
        Assert.Equal(0f, colosseum.transform.position.y, 0.01f);
        Assert.Empty(colosseum.GetComponentsInChildren<MeshCollider>(true));
        Assert.NotNull(colosseum.GetComponent<ColosseumProximity>());
        Collider[] proxies = colosseum.transform.Find(ColosseumHubSetup.ProxyRootName).GetComponentsInChildren<Collider>(true);
        Assert.InRange(proxies.Length, 1, ColosseumHubSetup.MaxProxyColliders);
        Assert.All(proxies, c => Assert.False(c.enabled));

        // The local player spawns inside once the hub is up; the proxies wait out the delay after a level load.
        var player = new GameObject("Player");
        player.AddComponent<PlayerMove>();
        TestGame.Frames(2);
        Assert.All(proxies, c => Assert.False(c.enabled));
        TestGame.Seconds(2.5f);
        Assert.All(proxies, c => Assert.True(c.enabled));
        Assert.InRange(player.transform.position.y, -0.01f, 0.1f);

        player.transform.position = new Vector3(150f, 0f, 0f);
        TestGame.Frames(2);
        Assert.All(proxies, c => Assert.False(c.enabled));
    }

    [Fact]
    public void PlayerMovement_WalksSprintsJumpsAndFalls()
    {
        TestGame.Boot();
        Ground();
        // On the Unit layer, so the ground check (Default) does not see the player's own capsule.
        var player = new GameObject("Player");
        player.layer = LayerMask.NameToLayer("Unit");
        player.transform.position = new Vector3(0f, 3f, 0f);
        var groundCheck = new GameObject("GroundCheck").transform;
        groundCheck.SetParent(player.transform, false);
        groundCheck.localPosition = new Vector3(0f, -1f, 0f);
        var movement = player.AddComponent<PT_PlayerMovement>();
        movement.controller = player.AddComponent<CharacterController>();
        movement.groundCheck = groundCheck;
        movement.groundMask = 1 << 0;

        TestGame.Frames(60);
        Assert.Equal(1f, player.transform.position.y, 0.1f);

        Vector3 Held(params string[] keys)
        {
            Vector3 start = player.transform.position;
            foreach (string key in keys)
                InputHost.Hold(key, 30);
            TestGame.Frames(31);
            return player.transform.position - start;
        }
        Assert.Equal(2.5f, Held("W").z, 0.1f);
        Assert.Equal(-2.5f, Held("S").z, 0.1f);
        Assert.Equal(-2.5f, Held("A").x, 0.1f);
        Assert.Equal(2.5f, Held("D").x, 0.1f);
        Assert.Equal(5f, Held("W", "LeftShift").z, 0.1f);

        InputHost.Press("Space");
        TestGame.Frames(10);
        Assert.True(player.transform.position.y > 1.8f);
        TestGame.Frames(110);
        Assert.Equal(1f, player.transform.position.y, 0.1f);
    }

    [Fact]
    public void MouseLook_TurnsTheBody_AndPitchesTheCameraWithinItsClamp()
    {
        TestGame.Boot();
        InputHost.SetMousePosition(640f, 360f);
        TestGame.Frames(1);
        var body = new GameObject("Player");
        var cam = new GameObject("Main Camera");
        cam.transform.SetParent(body.transform, false);
        cam.AddComponent<PT_MouseLook>().playerBody = body.transform;
        TestGame.Frames(1);

        // 25 pixels at sensitivity 100 turn 50 degrees; 10 pixels up look 20 degrees up.
        InputHost.SetMousePosition(665f, 370f);
        TestGame.Frames(1);
        Assert.True(body.transform.rotation == Quaternion.Euler(0f, 50f, 0f));
        Assert.True(cam.transform.localRotation == Quaternion.Euler(-20f, 0f, 0f));

        InputHost.SetMousePosition(665f, 720f);
        TestGame.Frames(1);
        Assert.True(cam.transform.localRotation == Quaternion.Euler(-90f, 0f, 0f));
    }

    [Fact]
    public void DebugPawn_BringsItsNetworkObject()
    {
        TestGame.Boot();
        var pawn = new GameObject("DebugPawn").AddComponent<NetworkDebugPawn>();

        NetworkObject nob = Assert.Single(pawn.GetComponents<NetworkObject>());
        Assert.Same(nob, pawn.NetworkObject);
    }
}
