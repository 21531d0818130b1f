using LiteNetLib.Utils;
using UnityEngine;

/// <summary>
/// Reads and writes the face mesh wire format. Every array starts with an int count, little-endian
/// as LiteNetLib writes it.
/// </summary>
public static class NetUtils
{
    public static byte[] GetByteArray(NetDataReader reader)
    {
        byte[] bytes = new byte[reader.GetInt()];
        reader.GetBytes(bytes, bytes.Length);
        return bytes;
    }

    public static Vector3[] GetVector3Array(NetDataReader reader)
    {
        Vector3[] array = new Vector3[reader.GetInt()];
        for (int i = 0; i < array.Length; i++)
        {
            array[i] = GetVector3(reader);
        }
        return array;
    }

    public static Vector2[] GetVector2Array(NetDataReader reader)
    {
        Vector2[] array = new Vector2[reader.GetInt()];
        for (int i = 0; i < array.Length; i++)
        {
            array[i] = new Vector2(reader.GetFloat(), reader.GetFloat());
        }
        return array;
    }

    /// <summary>
    /// Position (x, y, z), rotation (x, y, z, w), then scale (x, y, z).
    /// </summary>
    public static (Vector3 pos, Quaternion rot, Vector3 scale) GetTransform(NetDataReader reader)
    {
        Vector3 pos = GetVector3(reader);
        Quaternion rot = new Quaternion(reader.GetFloat(), reader.GetFloat(), reader.GetFloat(), reader.GetFloat());
        return (pos, rot, GetVector3(reader));
    }

    public static void PutArrayArray(NetDataWriter writer, byte[][] arrays)
    {
        writer.Put(arrays.Length);
        foreach (byte[] array in arrays)
        {
            writer.Put(array.Length);
            writer.Put(array);
        }
    }

    public static byte[][] GetByteArrayArray(NetDataReader reader)
    {
        byte[][] arrays = new byte[reader.GetInt()][];
        for (int i = 0; i < arrays.Length; i++)
        {
            arrays[i] = GetByteArray(reader);
        }
        return arrays;
    }

    private static Vector3 GetVector3(NetDataReader reader)
    {
        return new Vector3(reader.GetFloat(), reader.GetFloat(), reader.GetFloat());
    }
}
