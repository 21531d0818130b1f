/*
 * Receives face mesh frames from a LiteNetLib reader and applies them as a mesh and transform on
 * faceMeshFilter, optionally recording the raw packets. The static clientActors set holds every
 * enabled instance. In Write mode, Deserialize appends each packet's raw data. SaveRecording
 * writes those frames as one array of byte arrays, and LoadRecording reads that format back into
 * recordedFrames.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.Linq;
using UnityEngine.Rendering;
using LiteNetLib;
using LiteNetLib.Utils;

public class ClientActor : MonoBehaviour
{
    public enum RecordingMode
    {
        None,
        Read,
        Write
    }

    public enum PlaybackMode
    {
        Pause,
        Play
    }

    public RecordingMode mode;

    public static HashSet<ClientActor> clientActors = new HashSet<ClientActor>();

    private Mesh faceMesh;
    public MeshFilter faceMeshFilter;
    
    private List<byte[]> recordedFrames = new List<byte[]>();

    void Awake()
    {
        
    }

    private void OnEnable()
    {
        clientActors.Add(this);
    }

    private void OnDisable()
    {
        clientActors.Remove(this);
    }

    public void Deserialize(NetDataReader reader)
    {
        if(mode == RecordingMode.Write)
        {
            // Recording happens before the empty check, so packets without mesh data are stored
            // too.
            recordedFrames.Add(reader.RawData);
        }

        // A single Mesh is created once and reused for every frame.
        if (faceMesh == null)
        {
            faceMesh = new Mesh();
        }

        if(reader.AvailableBytes <= 0)
        {
            Debug.Log("No face mesh data");
            return;
        }

        // The fields are read in the order vertices, indices, UVs, normals, then transform, which
        // must match the sender's write order.
        Vector3[] vertices = NetUtils.GetVector3Array(reader);
        int[] indices = reader.GetIntArray();
        Vector2[] uv = NetUtils.GetVector2Array(reader);
        Vector3[] normals = NetUtils.GetVector3Array(reader);

        // Vertices are set before triangles so that the new indices are checked against the new
        // vertex count.
        faceMesh.vertices = vertices;
        faceMesh.triangles = indices;
        faceMesh.uv = uv;
        faceMesh.normals = normals;
        // Passing false keeps the CPU-side copy readable after upload.
        faceMesh.UploadMeshData(false);
        faceMeshFilter.sharedMesh = faceMesh;

        (Vector3 pos, Quaternion rot, Vector3 scale) = NetUtils.GetTransform(reader);

        faceMeshFilter.transform.localPosition = pos;
        faceMeshFilter.transform.localRotation = rot;
        faceMeshFilter.transform.localScale = scale;
    }

    public void SaveRecording(string recordingPath)
    {
        if(string.IsNullOrEmpty(recordingPath))
        {
            Debug.LogWarning("No path set to record actor");
            return;
        }

        NetDataWriter writer = new NetDataWriter();
        // Each recorded packet becomes one element of the written array.
        NetUtils.PutArrayArray(writer, recordedFrames.ToArray());
        File.WriteAllBytes(recordingPath, writer.CopyData());
    }

    public void LoadRecording(string recordingPath)
    {
        if (string.IsNullOrEmpty(recordingPath))
        {
            Debug.LogWarning("No path set to load recording");
            return;
        }

        byte[][] loadedFrames = NetUtils.GetByteArrayArray(new NetDataReader(File.ReadAllBytes(recordingPath)));
        // Loaded frames are appended, so loading adds to any frames already recorded.
        for(int i = 0; i < loadedFrames.Length; i++)
        {
            recordedFrames.Add(loadedFrames[i]);
        }
    }
}
