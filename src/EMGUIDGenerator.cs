/*
 * Builds a 36-character identifier from a device-model checksum, clock seconds, play time in
 * milliseconds and random numbers, all written in hex.
 */
using UnityEngine;
using System.Text;

public class EMGUIDGenerator
{
    public static string GenerateUID()
    {
        int seconds = (int)(EMClock.instance.UntrustedSecondsSince1970());
        int milliseconds = (int)(Time.time * 1000);
        
        int uniqueRandomNumber = Random.Range(0, int.MaxValue);
        string deviceModel = DeviceModelAsHexString();
        StringBuilder builder = new StringBuilder(string.Format("{0}{1}{2}{3}", deviceModel, seconds.ToString("X"), milliseconds.ToString("X"), uniqueRandomNumber.ToString("X")));
        while (builder.Length < 32)
        {
            builder.Append(Random.Range(0, int.MaxValue).ToString("X"));
        }
        // The padding loop guarantees at least 32 characters, and the rest is cut so that the four
        // inserts give an 8-4-4-4-12 layout.
        builder.Length = 32;
        builder.Insert(8, '-');
        builder.Insert(13, '-');
        builder.Insert(18, '-');
        builder.Insert(23, '-');
        
        return builder.ToString();
    }
    
    private static string DeviceModelAsHexString()
    {
        int sum = 0;
        
        var deviceModel = SystemInfo.deviceModel;
        foreach (char c in deviceModel)
        {
            // Adds the character codes, so "ab" gives 97+98=195, which is returned as "C3".
            sum += c;
        }
        
        return sum.ToString("X");
    }
        
}
