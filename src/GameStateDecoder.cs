/*
 * Applies a server game-state snapshot to the local player progression, then saves it. Only the
 * first snapshot is read. Its privateSnapshot field holds a second JSON string, which is parsed
 * again for hints, settings, robot names, per-chapter bit strings and optional achievements.
 * Afterwards achievements are re-synced, the tutorial check runs, a snapshot upload is forced and
 * the game is saved locally.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Facebook.MiniJSON;
using System.Runtime.Serialization.Formatters.Binary;

public class GameStateDecoder {
	public GameStateDecoder() {

	}
	
	public void DecodeSnapshots(List<object> snapshots, bool clearOldProgress) {
		
		EMGame.mainGame.GetComponent<CinematicManager>().StopAllCinematics();
		Dictionary<string, object> dict = Json.Deserialize(snapshots[0] as string) as Dictionary<string,object>;
		string privateStateJSON = (string)dict["privateSnapshot"];
				
		Dictionary<string,object> privateDictionary = Json.Deserialize(privateStateJSON) as Dictionary<string,object>;
		
		GameData gameData = EMGame.mainGame.GetComponent<GameData>();
		PlayerProgression progression = gameData.playerProgression;

		// MiniJSON returns whole numbers as boxed Int64, which must be unboxed as long before
		// narrowing to int.
		progression.hints = (int)(System.Int64)privateDictionary["hints"];
		progression.extrasUnlocked = Convert.ToBoolean(privateDictionary["extrasUnlocked"]);
		progression.robot1Pronoun = (PlayerProgression.RobotPronoun)(int)(System.Int64)privateDictionary["robot1Pronoun"];
		progression.robot2Pronoun = (PlayerProgression.RobotPronoun)(int)(System.Int64)privateDictionary["robot2Pronoun"];

		progression.robot1Name = (string)privateDictionary["robot1Name"];
		progression.robot2Name = (string)privateDictionary["robot2Name"];
		progression.notificationsEnabled = Convert.ToBoolean(privateDictionary["notificationsEnabled"]);
		// Names arrive percent-escaped, so "Robo%20One" becomes "Robo One".
		progression.robot1Name = Uri.UnescapeDataString(progression.robot1Name);
		progression.robot2Name = Uri.UnescapeDataString(progression.robot2Name);

		// Without clearing, imported chapters and achievements are applied over the existing ones.
		if(clearOldProgress){
			progression.ClearChapterProgression();
			progression.ClearUnlockedAchievements();
		}

		Dictionary<string, object> chapters = (Dictionary<string, object>)privateDictionary ["chapters"];				
		
		foreach(string key in chapters.Keys){			
			string bitString = (string)chapters[key];
			
			// Keys are chapter numbers as text, such as "2", each mapped to that chapter's bit
			// string. The chapter is unlocked before its progression is fetched and filled.
			int chapterNumber = int.Parse(key);
			
			progression.UnlockChapter(chapterNumber);

			ChapterProgression chapterProgression = progression.ProgressionForChapter(chapterNumber);
			chapterProgression.ImportBitString(bitString);
			
		}
			
		object achievementsValue = null;
		privateDictionary.TryGetValue("achievements", out achievementsValue);
		// Achievements are optional; when the key is absent, the current ones are kept.
		if(achievementsValue != null){
			progression.ImportUnlockedAchievements((int)(System.Int64)achievementsValue);
		}		
		EMGame.mainGame.GetComponent<AchievementHelper>().UnlockedAchievementsInGameDataChanged();
		
		EMGame.mainGame.GetComponent<CinematicManager>().PlayTutorialIfNecessary();
		
		EMNetworkService.instance.ForceScheduling<EMSnapshotUploadScheduler>(null);
		EMGame.mainGame.GetComponent<SaveManager>().Save();
	}
}
