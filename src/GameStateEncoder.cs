/*
 * Builds two JSON snapshots of the player's state and returns those that differ from the strings
 * last uploaded. The private one holds chapter progress, hints, extras, robot names and pronouns,
 * notifications and achievements. The parsed one holds robot names, notifications and device and
 * app details.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Facebook.MiniJSON;

public class GameStateEncoder
{
	public GameStateEncoder() {}

    /// <summary>
    /// Provide lastUploadedSnapshots as such:
    /// {
    ///    "private": SOMESTRING,
    ///    "parsed": SOMESTRING
    /// } 
    /// </summary>
    /// <returns>Pairs of snapshot and snapshot key for every snapshot that changed since the last upload.</returns>
    /// <param name="lastUploadedSnapshots">Last uploaded snapshots to Facebook (remote snapshots). Used in order to figure out which snapshots to upload (diff).</param>
    public List<object> EncodeGame(Dictionary<string, string> lastUploadedSnapshots)
    {
        // Both snapshots are rebuilt on every call; the comparison below decides which ones are
        // returned.
        string privateSnapshot = EncodePrivateSnapshotAsString();
        string parsedSnapshot = EncodeParsedSnapshotAsString();

        string lastUploadedPrivateSnapshot = null;
        string lastUploadedParsedSnapshot = null;

        // A null dictionary or a missing key leaves the previous value null, so that snapshot
        // counts as changed.
        if (lastUploadedSnapshots != null)
        {
            lastUploadedSnapshots.TryGetValue("private", out lastUploadedPrivateSnapshot);
            lastUploadedSnapshots.TryGetValue("parsed", out lastUploadedParsedSnapshot);
        }

        List<object> snapshotsToUpload = new List<object>();

        // Comparison is exact string equality of the serialized JSON.
        if (privateSnapshot != null && !privateSnapshot.Equals(lastUploadedPrivateSnapshot))
        {
            // The result is a flat list with each snapshot followed by its key. If only the parsed
            // one changed, it is [parsedJson, "parsed"]; if nothing changed, it is empty.
            snapshotsToUpload.Add(privateSnapshot);
            snapshotsToUpload.Add("private");
        }

        if (parsedSnapshot != null && !parsedSnapshot.Equals(lastUploadedParsedSnapshot))
        {
            snapshotsToUpload.Add(parsedSnapshot);
            snapshotsToUpload.Add("parsed");
        }

        return snapshotsToUpload;
    }

    // Private: chapter progress, hints, achievements, ...
    // Use only by the current user
    private Dictionary<string, object> EncodePrivateSnapshot()
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();

        // Chapter progress
        PlayerProgression playerProgression = EMGame.mainGame.GetComponent<GameData>().playerProgression;
        Dictionary<string, object> chapters = new Dictionary<string, object>();

        // Chapters 1 to 4 are stored under the string keys "1" to "4"; a chapter with no
        // progression is left out.
        for (int chapter = 1; chapter <= 4; chapter++)
        {
            ChapterProgression progression = playerProgression.ProgressionForChapter(chapter);

            if (progression != null)
                chapters[chapter.ToString()] = progression.ProgressAsBitString();
        }

        dict["chapters"] = chapters;

        dict["hints"] = playerProgression.hints;
        dict["extrasUnlocked"] = playerProgression.extrasUnlocked;
        // Pronouns are stored as their integer enum values.
        dict["robot1Pronoun"] = (int)playerProgression.robot1Pronoun;
        dict["robot2Pronoun"] = (int)playerProgression.robot2Pronoun;

        var robot1Name = playerProgression.robot1Name ?? ""; // NULL-safe
        robot1Name = Uri.EscapeDataString(robot1Name); // URL format
        var robot2Name = playerProgression.robot2Name ?? "";  // NULL-safe
        robot2Name = Uri.EscapeDataString(robot2Name); // URL format

        // Names are stored percent-encoded, for example "R 2" becomes "R%202", so readers must
        // decode them.
        dict["robot1Name"] = robot1Name;
        dict["robot2Name"] = robot2Name;

        dict["notificationsEnabled"] = playerProgression.notificationsEnabled;

        dict["achievements"] = playerProgression.unlockedAchievements;

        return dict;
    }

    private string EncodePrivateSnapshotAsString()
    {
        var dict = EncodePrivateSnapshot();
        return Json.Serialize(dict);
    }

    // Parsed: read only
    // Data that is safe for all users (friends) to read
    private Dictionary<string, object> EncodeParsedSnapshot()
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();

        PlayerProgression playerProgression = EMGame.mainGame.GetComponent<GameData>().playerProgression;

        var robot1Name = playerProgression.robot1Name ?? "";  // NULL-safe
        robot1Name = Uri.EscapeDataString(robot1Name); // URL format
        var robot2Name = playerProgression.robot2Name ?? "";  // NULL-safe
        robot2Name = Uri.EscapeDataString(robot2Name); // URL format

        dict["robot1Name"] = robot1Name;
        dict["robot2Name"] = robot2Name;
        dict["notificationsEnabled"] = playerProgression.notificationsEnabled;

        // Device and app details are read fresh each time, so an app or OS update changes this
        // snapshot and causes it to be uploaded again.
        dict["lang"] = Localization.language;
        dict["loc"] = EMGenericPluginInterface.Locale();
        dict["appVersion"] = EMGenericPluginInterface.AppVersion();
        dict["os"] = EMGenericPluginInterface.OSVersion();
        dict["device"] = EMGenericPluginInterface.DeviceClass();

        return dict;
    }

    private string EncodeParsedSnapshotAsString()
    {
        var dict = EncodeParsedSnapshot();
        return Json.Serialize(dict);
    }
}
