/*
 * Part of the Photon stand-in: the messages the room server and its clients exchange over TCP.
 * A message is an operation name and a list of int, bool or string values; an enum travels as
 * its int.
 */
using System;
using System.Collections.Generic;
using System.IO;

internal static class Wire
{
    public static object Plain(object value)
    {
        return value is Enum ? Convert.ToInt32(value) : value;
    }

    public static void Write(BinaryWriter writer, string op, IList<object> values)
    {
        lock (writer)
        {
            writer.Write(op);
            writer.Write(values.Count);
            foreach (object raw in values)
            {
                object value = Plain(raw);
                if (value is int)
                {
                    writer.Write((byte)0);
                    writer.Write((int)value);
                }
                else if (value is bool)
                {
                    writer.Write((byte)1);
                    writer.Write((bool)value);
                }
                else
                {
                    writer.Write((byte)2);
                    writer.Write((string)value);
                }
            }
            writer.Flush();
        }
    }

    public static object[] Read(BinaryReader reader, out string op)
    {
        op = reader.ReadString();
        object[] values = new object[reader.ReadInt32()];
        for (int i = 0; i < values.Length; i++)
        {
            byte tag = reader.ReadByte();
            values[i] = tag == 0 ? reader.ReadInt32() : tag == 1 ? (object)reader.ReadBoolean() : reader.ReadString();
        }
        return values;
    }
}
