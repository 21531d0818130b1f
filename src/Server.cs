/*
 * Runs a LiteNetLib host that starts listening on a default port as soon as the component starts.
 * Update pumps the manager's queued events into this listener's callbacks. Every connection
 * request is accepted, and each connected peer gets its own ClientActor instantiated from a
 * prefab. Incoming packets from a peer are handed to that peer's actor for deserialization. The
 * actor is destroyed when the peer disconnects.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using LiteNetLib;
using LiteNetLib.Layers;
using LiteNetLib.Utils;
using UnityEngine;

public class Server : MonoBehaviour, INetEventListener
{
    private const int DEFAULT_PORT = 25589;
    private const int UPDATE_TIME = 5;
    public NetManager manager;

    public GameObject clientActorPrefab;

    private Dictionary<NetPeer, ClientActor> clientActors = new Dictionary<NetPeer, ClientActor>();

    public void Host(int port = DEFAULT_PORT)
    {
        manager = new NetManager(this);
        manager.Start(port);
        manager.UpdateTime = UPDATE_TIME;
    }

    public void Close()
    {
        // The null check makes repeated Close calls harmless, and Update stops polling after the
        // manager is cleared.
        if (manager == null)
            return;
        
        manager.Stop();
        manager = null;
    }

    public void Start() {
        Host(DEFAULT_PORT);
    }

    public void Update() {
        if(manager == null)
            return;
        
        // Events are dispatched here, so the callbacks below run on Unity's main thread during
        // Update.
        manager.PollEvents();
    }

    public void OnConnectionRequest(ConnectionRequest request)
    {
        Debug.Log("Incoming connection");
        
        request.Accept();
    }

    public void OnNetworkError(IPEndPoint endPoint, SocketError socketError)
    {
    }

    public void OnNetworkLatencyUpdate(NetPeer peer, int latency)
    {
        
    }

    public void OnNetworkReceive(NetPeer peer, NetPacketReader reader, byte channelNumber, DeliveryMethod deliveryMethod)
    {
        // Packets from a peer with no registered actor are dropped.
        if (!clientActors.ContainsKey(peer))
            return;
        
        Debug.Log(reader.AvailableBytes);
        // The unread bytes are copied into a fresh NetDataReader that the actor consumes.
        clientActors[peer].Deserialize(new NetDataReader(NetUtils.GetByteArray(reader)));
    }

    public void OnNetworkReceiveUnconnected(IPEndPoint remoteEndPoint, NetPacketReader reader, UnconnectedMessageType messageType)
    {
    }

    public void OnPeerConnected(NetPeer peer)
    {
        //clear out the old actor, we shouldn't have one lingering if we got a reconnect message but we lost the old connection without realizing somehow. basically double safey
        if (clientActors.ContainsKey(peer))
        {
            Destroy(clientActors[peer].gameObject);
            clientActors.Remove(peer);
        }

        clientActors[peer] = Instantiate(clientActorPrefab).GetComponent<ClientActor>();
        // The new instance is activated explicitly after instantiation.
        clientActors[peer].gameObject.SetActive(true);
    }

    public void OnPeerDisconnected(NetPeer peer, DisconnectInfo disconnectInfo)
    {
        // Checking the key first means a disconnect for an unknown peer does nothing.
        if (clientActors.ContainsKey(peer))
        {
            Destroy(clientActors[peer].gameObject);
            clientActors.Remove(peer);
        }
    }
}
