/*
 * Supplies unit and AI player names from a list chosen at Awake: a bot_names.txt under persistent
 * data if it has lines, else the lines of the assigned text asset. SetNameList swaps in another
 * list, and ResetToBaseNames restores the startup one.
 */
using Newtonsoft.Json;
using UnityEngine;
using System;

using System.IO;

public class NameGenerator : ResourceSingleton<NameGenerator> {

	const string CUSTOM_NAMES = "bot_names.txt";

	public TextAsset namesAst;
	string[] baseNames;
	string[] names;

	void Awake() {
		
		string customNameFile = System.IO.Path.Combine(Application.persistentDataPath, CUSTOM_NAMES);
		if (File.Exists(customNameFile)) {
			this.names = this.baseNames = File.ReadAllLines(customNameFile);
		}
		
		// An empty custom file also falls back to the asset, whose blank lines are dropped.
		if ( this.names == null || this.names.Length == 0) {
			this.names = this.baseNames = this.namesAst.text.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
		}
	}
	
	public void SetNameList(string[] names) {
		this.names = names;
	}

	public void ResetToBaseNames() {
		names = this.baseNames;
	}

	public string GetName(Unit unit) {
		return names[unit.ownerData.owner.GetRandomRange(0, names.Length - 1, unit.uid)];
	}

	public string GetAIName(Player player,  int seed) {
		return names[player.GetRandomRange(0, names.Length - 1, seed)];
	}


}
