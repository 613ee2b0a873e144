/*
 * Scrambles bytes in place by XOR with a keystream seeded from the data length, with UTF-8
 * wrappers for strings; null input gives null or does nothing.
 */
using UnityEngine;
using System.Text;

public class EMEncryption
{
    private static void EncryptPacket(byte[] data, long size)
    {
        // Seeding from the length lets the same stream be rebuilt without storing a key.
        uint key = (uint)size;

        for (uint i = 0; i < size; i++)
        {
            key = (uint)(key * 279470273ul % 4294967291ul);
            data[i] = (byte)(data[i] ^ (byte)((key >> 17)));
        }
    }

    private static void DecryptPacket(byte[] data, long size)
    {
        // XOR with the same length-seeded stream undoes itself, so decrypting is the same pass as
        // encrypting.
        EncryptPacket(data, size);
    }

    public static byte[] EncryptString(string str)
    {
        if (str == null)
        {
            return null;
        }
		
        byte[] returnVal = Encoding.UTF8.GetBytes(str);
		
        EncryptPacket(returnVal, returnVal.LongLength);
		
        return returnVal;
    }

    public static void EncryptData(byte[] data)
    {
        if (data == null)
        {
            return;
        }

        EncryptPacket(data, data.LongLength);
    }

    public static void DecryptData(byte[] data)
    {
        if (data == null)
        {
            return;
        }

        DecryptPacket(data, data.LongLength);
    }

    public static string DecryptDataToString(byte[] data)
    {
        if (data == null)
        {
            return null;
        }

        // Works in place, so the caller's array holds the plain bytes afterwards.
        DecryptPacket(data, data.LongLength);

        string returnVal = Encoding.UTF8.GetString(data);

        return returnVal;
    }

    

}
