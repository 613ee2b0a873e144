/*
 * Holds one player's account identity, login preferences and a map of last uploaded snapshots, and
 * writes them to and reads them from a SerializationInfo by string keys through the overrides of
 * the EMSimpleSerializableObject base. Serialize and Deserialize must use the same key for each
 * field, or a value written by one is not read back by the other. The snapshot map is a plain
 * Dictionary in memory and is wrapped in EMSerializableDictionary only while stored.
 * UpdateLastUploadedSnapshots merges newer entries into that map.
 */
using UnityEngine;
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;

[Serializable]
public class EMAccount : EMSimpleSerializableObject
{
	/// <summary>
	/// Starts empty, so the getter and UpdateLastUploadedSnapshots have a dictionary to work with
	/// on a freshly constructed account.
	/// </summary>
	private Dictionary<string, string> mLastUploadedSnapshots = new Dictionary<string, string>();

    #region properties
    public string ephemeralName { get; set; }
    public string durableName { get; set; }
    public string authenticatorName { get; set; }
    public string accountID { get; set; }
    public string profileKey { get; set; }
    public string facebookID { get; set; }
    public string gameCenterID { get; set; }
    public string apnsToken { get; set; }
    public bool facebookLoginOnStart { get; set; }
    public bool gameCenterLoginOnStart { get; set; }
    public bool needFacebookFriendsAfterTransfer { get; set; }
    public bool needGameCenterFriendsAfterTransfer { get; set; }
    public int snapshotVersion { get; set; }
    public string dataGroup { get; set; }
    public string referralCode { get; set; }
	
    /// <summary>
    /// Returns the live dictionary, so any change a caller makes through it changes what the next
    /// Serialize writes.
    /// </summary>
    public Dictionary<string, string> lastUploadedSnapshots { get { return mLastUploadedSnapshots; }}
    #endregion
    
    public EMAccount() : base()
    {
    }
    
    protected EMAccount(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
    
    protected override void Serialize(SerializationInfo info)
    {
        info.AddValue("ephemeralName", ephemeralName);
        info.AddValue("durableName", durableName);
        info.AddValue("authenticatorName", authenticatorName);
        info.AddValue("accountID", accountID);
        info.AddValue("profileKey", profileKey);
        info.AddValue("facebookID", facebookID);
        info.AddValue("gameCenterID", gameCenterID);
        info.AddValue("apnsToken", apnsToken);
        info.AddValue("facebookLoginOnStart", facebookLoginOnStart);
        info.AddValue("gameCenterLoginOnStart", gameCenterLoginOnStart);
        info.AddValue("needFacebookFriendsAfterTransfer", needFacebookFriendsAfterTransfer);
        info.AddValue("needGameCenterFriendsAfterTransfer", needGameCenterFriendsAfterTransfer);
        info.AddValue("snapshotVersion", snapshotVersion);
		// The dictionary is wrapped for storage, and Deserialize reads it back under the same key
		// with GetComplexValueFromSerializationInfo.
		info.AddValue("lastUploadedSnapshots", new EMSerializableDictionary<string, string>(mLastUploadedSnapshots));
        info.AddValue("dataGroup", dataGroup);
        info.AddValue("referralCode", referralCode);
    }
    
    protected override void Deserialize(SerializationInfo info)
    {
        ephemeralName = info.GetString("ephemeralName");
        durableName = info.GetString("durableName");
        authenticatorName = info.GetString("authenticatorName");
        accountID = info.GetString("accountID");
        profileKey = info.GetString("profileKey");
        facebookID = info.GetString("facebookID");
        gameCenterID = info.GetString("gameCenterID");
        apnsToken = info.GetString("apnsToken");
        facebookLoginOnStart = info.GetBoolean("facebookLoginOnStart");
        gameCenterLoginOnStart = info.GetBoolean("gameCenterLoginOnStart");
        needFacebookFriendsAfterTransfer = info.GetBoolean("needFacebookFriendsAfterTransfer");
        needGameCenterFriendsAfterTransfer = info.GetBoolean("needGameCenterFriendsAfterTransfer");
        snapshotVersion = info.GetInt32("snapshotVersion");
        dataGroup = info.GetString("dataGroup");
        referralCode = info.GetString("referralCode");
		
		var lastUploadedSnapshotsExtended = this.GetComplexValueFromSerializationInfo<EMSerializableDictionary<string, string> >("lastUploadedSnapshots");
		// A missing wrapper, or one with no dictionary, falls back to a new empty dictionary, so
		// the map is non-null after Deserialize.
		if (lastUploadedSnapshotsExtended != null && lastUploadedSnapshotsExtended.dictionary != null)
		{
			mLastUploadedSnapshots = lastUploadedSnapshotsExtended.dictionary;
		}
		else
		{
			mLastUploadedSnapshots = new Dictionary<string, string>();
		}
    }
	
	/// <summary>
	/// Entries in newestSnapshots replace values with the same key and add new keys, while keys
	/// absent from it are kept. When the map is null, the passed dictionary itself is adopted, so
	/// later changes to it show up here.
	/// </summary>
	public void UpdateLastUploadedSnapshots(Dictionary<string, string> newestSnapshots)
	{
		if (mLastUploadedSnapshots == null)
		{
			mLastUploadedSnapshots = newestSnapshots;
		}
		else
		{
			foreach (var kv in newestSnapshots)
			{
				mLastUploadedSnapshots[kv.Key] = kv.Value;
			}
		}
	}
}
