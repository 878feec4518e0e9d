/*
 * Vectors and quaternions are stored as back-to-back 4-byte floats with no header, so each read
 * method must be called in the same order its matching write was.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// Binary read/write of engine math types for the save files, and colour helpers.
/// </summary>
public static class UnityUtils
{
    public static Vector3 readVector3(BinaryReader reader)
    {
        // C# evaluates arguments left to right, so the three reads yield x, y, z in the order
        // writeVector3 wrote them.
        return new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
    }

    public static void writeVector3(BinaryWriter writer, Vector3 v)
    {
        writer.Write(v.x);
        writer.Write(v.y);
        writer.Write(v.z);
    }

    public static Quaternion readQuaternion(BinaryReader reader)
    {
        // The constructor takes x, y, z, w, which matches writeQuaternion's order, 16 bytes in
        // all.
        return new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
    }

    public static void writeQuaternion(BinaryWriter writer, Quaternion q)
    {
        writer.Write(q.x);
        writer.Write(q.y);
        writer.Write(q.z);
        writer.Write(q.w);
    }

    /// <summary>A colour written as 0xRRGGBBAA.</summary>
    public static Color32 hexToColor32(uint hex)
    {
        // Each byte cast keeps the low eight bits of its shift, e.g. 0xFF8000FF gives r 255, g
        // 128, b 0, a 255.
        return new Color32((byte)(hex >> 24), (byte)(hex >> 16), (byte)(hex >> 8), (byte)hex);
    }
}
