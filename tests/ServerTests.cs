/*
 * Connects a LiteNetLib client playing the phone to the scene's server on the loopback address and
 * checks the actors it spawns. There is one actor per peer, replaced on a repeated connect and
 * destroyed on disconnect. Each packet sets the face mesh and pose, and packets are recorded to
 * files that load and save back unchanged. Until pumps both sides and runs frames until a
 * condition holds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using LiteNetLib;
using LiteNetLib.Utils;
using UnityEngine;
using Xunit;

public class ServerTests : SceneTest
{
    readonly NetManager phone = new NetManager(new EventBasedNetListener());
    NetPeer peer;

    ClientActor Connect()
    {
        // The actor list is static, so leftovers from earlier tests are cleared first.
        ClientActor.clientActors.Clear();
        Start("Server");
        phone.Start();
        peer = phone.Connect("127.0.0.1", 25589, "");
        Until(() => ClientActor.clientActors.Any(a => a.name == "Client Actor(Clone)"));
        return ClientActor.clientActors.Single(a => a.name == "Client Actor(Clone)");
    }

    void Until(Func<bool> condition)
    {
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            // Fails after five seconds rather than hanging when a packet never arrives.
            Assert.True(clock.Elapsed.TotalSeconds < 5, "timed out");
            phone.PollEvents();
            Frames(1);
            Thread.Sleep(5);
        }
    }

    /// <summary>Vertices, indices, UVs, normals and the transform, as the phone sends them.</summary>
    static byte[] Payload(float v)
    {
        var w = new NetDataWriter();
        // The layout is a count then xyz floats for vertices, an index array, a count then uv
        // pairs, a count then normals, and finally position, rotation and scale.
        w.Put(3);
        for (int i = 0; i < 9; i++)
        {
            w.Put(v + i);
        }
        w.PutArray(new[] { 0, 2, 1 });
        w.Put(3);
        for (int i = 0; i < 6; i++)
        {
            w.Put(v * i);
        }
        w.Put(3);
        for (int i = 0; i < 9; i++)
        {
            w.Put(-v);
        }
        // For v = 1, this gives position (1,2,3), rotation (0,0,0.6,0.8) and scale (1,2,1).
        foreach (var f in new[] { v, 2, 3, 0, 0, 0.6f, 0.8f, 1, 2, 1 })
        {
            w.Put(f);
        }
        return w.CopyData();
    }

    void Send(byte[] payload)
    {
        var w = new NetDataWriter();
        // The payload is framed by its length, written ahead of its bytes.
        w.Put(payload.Length);
        w.Put(payload);
        peer.Send(w, DeliveryMethod.ReliableOrdered);
    }

    [Fact]
    public void ConnectMakesAnActorAndDisconnectDestroysIt()
    {
        var actor = Connect();
        Assert.True(actor.gameObject.activeInHierarchy);
        var server = Get<Server>("Server");
        server.OnPeerConnected(server.manager.FirstPeer);
        Frames(1);
        // Connecting the same peer again destroys its first actor and makes a new one.
        Assert.True(actor == null);
        actor = ClientActor.clientActors.Single(a => a.name == "Client Actor(Clone)");

        peer.Disconnect();
        Until(() => actor == null);
        Assert.DoesNotContain(ClientActor.clientActors, a => a.name == "Client Actor(Clone)");
    }

    [Fact]
    public void PacketsSetTheFaceMeshAndTransform()
    {
        var actor = Connect();
        var filter = actor.faceMeshFilter;
        foreach (var v in new[] { 1f, 5f })
        {
            Send(Payload(v));
            Until(() => filter.sharedMesh && filter.sharedMesh.vertices[0].x == v);
            var mesh = filter.sharedMesh;
            // Vertex 2 is floats 6 to 8, giving v+6, v+7 and v+8; uv 2 is floats 4 and 5, giving
            // 4v and 5v.
            Near(new Vector3(v + 6, v + 7, v + 8), mesh.vertices[2]);
            Assert.Equal(new[] { 0, 2, 1 }, mesh.triangles);
            Assert.Equal(new Vector2(v * 4, v * 5), mesh.uv[2]);
            Near(new Vector3(-v, -v, -v), mesh.normals[1]);
            Near(new Vector3(v, 2, 3), filter.transform.localPosition);
            Assert.Equal(new Quaternion(0, 0, 0.6f, 0.8f), filter.transform.localRotation);
            Near(new Vector3(1, 2, 1), filter.transform.localScale);
        }

        Send(new byte[0]);
        Until(() => log.ToString().Contains("No face mesh data"));
        // An empty packet is logged, and the last mesh is kept.
        Assert.Equal(5, filter.sharedMesh.vertices[0].x);
    }

    [Fact]
    public void WriteModeRecordsPacketsThatSaveAndLoadBack()
    {
        var actor = Connect();
        actor.mode = ClientActor.RecordingMode.Write;
        Send(Payload(1));
        Send(Payload(2));
        Until(() => actor.faceMeshFilter.sharedMesh && actor.faceMeshFilter.sharedMesh.vertices[0].x == 2);
        actor.SaveRecording("a.rec");
        // Write mode keeps each payload as sent and saves them as an array of byte arrays.
        Assert.Equal(new[] { Payload(1), Payload(2) }, NetUtils.GetByteArrayArray(new NetDataReader(File.ReadAllBytes("a.rec"))));

        var player = new GameObject("Player").AddComponent<ClientActor>();
        player.LoadRecording("a.rec");
        player.SaveRecording("b.rec");
        Assert.Equal(File.ReadAllBytes("a.rec"), File.ReadAllBytes("b.rec"));
        player.LoadRecording("a.rec");
        player.SaveRecording("b.rec");
        // Loading adds to what is already held, so a second load gives four packets.
        Assert.Equal(4, NetUtils.GetByteArrayArray(new NetDataReader(File.ReadAllBytes("b.rec"))).Length);

        player.SaveRecording("");
        player.LoadRecording(null);
        Assert.Contains("No path set to record actor", log.ToString());
        Assert.Contains("No path set to load recording", log.ToString());
        // Empty or null paths only log a message, and no third file is written.
        Assert.Equal(new[] { "a.rec", "b.rec" }, Directory.GetFiles(".", "*.rec").Select(Path.GetFileName).OrderBy(f => f));
    }

    public override void Dispose()
    {
        // Both network ends close before the base class quits the scene and restores the folder.
        phone.Stop();
        Get<Server>("Server").Close();
        base.Dispose();
    }
}
