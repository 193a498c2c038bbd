/*
 * Developer debug tools held as a resource singleton: a key chord flips the debug state, which
 * other code reads through IsOutputCustomLogs and IsShift and hears about through the onToggled
 * event and the "devToolsToggled" game event. Release builds can never switch it on. Static
 * helpers log messages tagged with the current game tick or write them under a Logs folder.
 * DevCommand is a serialisable command, and the extension changes the layer of a whole object
 * hierarchy.
 */
using UnityEngine;

using System.Collections.Generic;
	public class DevTools : ResourceSingleton<DevTools> {

		public List<DevCommand> activeDevCommands = new List<DevCommand>();

		//==============================
		// Materials
		public Material[] floorMaterials;
		public Material mainFloorMaterial;
		public Texture2D mainFloorTexture;
		public Texture2D debugFloorTexture;

		public bool isUnlockScenarios;
		public bool isOutputCustomLogs;

		public bool doesPauseOnReplayDesync;

		public int testInitPad;
		public int testItemPad;
		public int testX;

		public static bool isSerialiseCheckingTransportConnection;

		public bool isDevMode;

		public bool isOn { get; private set; }
		private int toggleCount;

		public static event System.Action<bool> onToggled;

		private void Update() {
			// GetKeyDown is true only on the frame PageDown is pressed, so holding both keys
			// toggles once, not every frame.
			if( Input.GetKey( KeyCode.PageUp ) && Input.GetKeyDown( KeyCode.PageDown ) )
				Toggle();

			// The settings panel opens only with debug mode on and in game mode. F9 flips it
			// between active and inactive.
			if( isOn && Game.instance != null && Game.instance.mode == Game.Mode.GAME && Input.GetKeyDown( KeyCode.F9 ) ) {
                Debug.Log("---GameUI.instance.devToolSettingsPanel.gameObject.activeSelf:" + GameUI.instance.devToolSettingsPanel.gameObject.activeSelf);
                if(GameUI.instance.devToolSettingsPanel.gameObject.activeSelf)
                {
                    GameUI.instance.devToolSettingsPanel.Deactivate( );
                }
                else
                {
                    GameUI.instance.devToolSettingsPanel.Activate();
                }
            }

		}

		private void Toggle() {
			// In Release builds the toggle is ignored, so isOn keeps its value and no listeners
			// are notified.
			if( ResourceSingleton< ProjectRomeSettings >.Instance.buildType == ProjectRomeSettings.BuildType.Release )
				return;

			isOn = !isOn;

			// The event is null when nothing has subscribed, so it is checked before invoking.
			if( DevTools.onToggled != null )
				DevTools.onToggled( isOn );

			GameEventAggregator.Emit( "devToolsToggled", isOn );
		}

		/// <summary>
		/// Runs once on startup. It turns the tools on in DEMO builds or in the Windows editor. The
		/// inner check matters only for the editor, where a Release build setting keeps them off.
		/// </summary>
		[RuntimeInitializeOnLoadMethod]
		static void OnInit() {
			if( ResourceSingleton< ProjectRomeSettings >.Instance.buildType == ProjectRomeSettings.BuildType.DEMO ||
				Application.platform == RuntimePlatform.WindowsEditor ) {
				if( ResourceSingleton< ProjectRomeSettings >.Instance.buildType != ProjectRomeSettings.BuildType.Release )
					ResourceSingleton< DevTools >.Instance.isOn = true;
			}
		}

		private void ToggleFloor() {
			toggleCount += 1;
			foreach( Material mat in this.floorMaterials ) {
				// Odd counts pick the faceted shader and even counts the plain one, so the first
				// call switches to faceted and the second switches back.
				if( toggleCount % 2 == 1 ) {
					mat.shader = Shader.Find( "Rome/TerrainNewMaskedFaceted" );
				} else {
					mat.shader = Shader.Find( "Rome/TerrainNewMasked" );
				}
			}
		}

		public bool IsOutputCustomLogs() {
			return this.isOn && this.isOutputCustomLogs;
		}

		public bool IsShift() {
			return this.isOn && ( Input.GetKey( KeyCode.LeftShift ) || Input.GetKey( KeyCode.RightShift ) );
		}

		/// <summary>
		/// Prefixes the current tick, so at tick 120 this prints "&lt;120&gt; message";
		/// Game.instance must exist.
		/// </summary>
		public static void Log( string message ) {
			Debug.Log( "<" + Game.instance.gameTick + "> " + message );
		}

		public static void Log( Entity entity, string message ) {
			Debug.Log( "<" + Game.instance.gameTick + "> [" + entity.uid + ": " + entity.GetName() + "]: " + message );
		}

		//=============================
		// Save To File
		public static void SaveLogToFile( string filename, string message ) {

			// The Logs folder is created on first use. StreamWriter overwrites any existing file
			// of that name.
			var path = System.IO.Path.Combine( Application.persistentDataPath, "Logs" );
			if( !System.IO.Directory.Exists( path ) )
				System.IO.Directory.CreateDirectory( path );

			using( var file = new System.IO.StreamWriter( path + filename ) ) {
				file.Write( message );
			}
		}

		public static void SaveLogToFile( string filename, string[] message ) {
			var path = System.IO.Path.Combine( Application.persistentDataPath, "Logs" );
			if( !System.IO.Directory.Exists( path ) )
				System.IO.Directory.CreateDirectory( path );

			using( var file = new System.IO.StreamWriter( path + filename ) ) {
				// Each array element goes on its own line.
				foreach( string str in message ) {
					file.WriteLine( str );
				}
			}
		}

		public static void UnInitGame() {
			// Drops every handler held by the static event.
			DevTools.onToggled = null;
		}

	}

	[System.Serializable]
	public class DevCommand {
		public enum Type {
			PAUSE,
		}

		public Type type;
		public int tick;

		public void Process() {
			// Only PAUSE is handled, and tick is not read here.
			if( type == Type.PAUSE )
				CoreManager.instance.PauseGame();
		}
	}

	
	public static class GameObjectExtensions {
		public static void ChangeLayers( this GameObject go, int layer ) {
			go.layer = layer;

			// Passing true includes inactive descendants, and the result also contains go's own
			// transform.
			foreach( var child in go.GetComponentsInChildren< Transform >( true ) ) {
				child.gameObject.layer = layer;
			}
		}
	}
