// Stand-in for Master Audio (sound manager): plays nothing, keeps bus and playlist mute state.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio {
	public class GroupBus {
		public bool isMuted;
	}

	public static class MasterAudio {
		static readonly Dictionary<string, GroupBus> buses = new Dictionary<string, GroupBus>();

		static MasterAudio () {
			Engine.OnReset += () => { buses.Clear(); PlaylistsMuted = false; };
		}

		public static bool PlaylistsMuted { get; private set; }

		/// <summary>
		/// These three do nothing here, while Master Audio plays the named sound group.
		/// </summary>
		public static void PlaySound (string soundGroupName) { }
		public static void PlaySound3DAtTransformAndForget (string soundGroupName, Transform sourceTrans) { }
		public static void PlaySound3DAtVector3AndForget (string soundGroupName, Vector3 sourcePosition) { }

		// A bus exists once it is named.
		public static GroupBus GrabBusByName (string busName) {
			GroupBus bus;
			if (!buses.TryGetValue(busName, out bus)) {
				bus = new GroupBus();
				buses[busName] = bus;
			}
			return bus;
		}

		public static void MuteBus (string busName) { GrabBusByName(busName).isMuted = true; }
		public static void UnmuteBus (string busName) { GrabBusByName(busName).isMuted = false; }
		public static void MutePlaylist () { PlaylistsMuted = true; }
		public static void UnmutePlaylist () { PlaylistsMuted = false; }
	}
}
