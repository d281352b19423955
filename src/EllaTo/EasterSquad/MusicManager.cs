/*
 * Plays one background clip per music mode and crossfades between audio sources when the mode
 * changes. The master client calls SetMusicMode, which sends a buffered RPC so every instance,
 * late joiners included, runs RpcSetMusicMode; that method swaps the active channel, loads the
 * matching clip into it and starts it. Each frame UpdateMusicChannels then eases the active
 * channel toward the state's maxVolume and every other channel toward silence.
 */
using DorneTix.Networking;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EllaTo.EasterSquad
{
	public class MusicManager : NetworkObject
	{

		public enum GameMusicMode
		{
			Village,
			CharacterSelection,
			Act1_Village,
			Act2a_Forest,
			Act2b_Ruins,
			Act2c_FactoryApproach,
			Act3_FactoryEntrance,
			Act4_FactoryTunnels,
			Act5_ShowDown,
			Victory,
			NONE

		}


		private MusicState _currentMusicState;

		public bool allowMusicOnClient = true;


		[Serializable]
		public class MusicState
		{
			public GameMusicMode musicMode;
			public AudioClip musicClip;
			public float maxVolume = 0.5f;
			public bool loop = true;
		}

		[Serializable]
		public class MusicChannel
		{
			public AudioSource audioSource;
			public bool isActiveChannel;
		}

		public GameMusicMode gameMusicMode;

		/// <summary>
		/// All game music modes and their corresponding clip information
		/// </summary>
		public List<MusicState> musicStates = new List<MusicState>();


		/// <summary>
		/// The music channels that allow cross fading from one song to the next
		/// </summary>
		public List<MusicChannel> musicChannels = new List<MusicChannel>();

		private MusicChannel _currentMusicChannel = null;

		public override void Start ()
		{
			base.Start ();

			// Called directly rather than through the RPC, so each instance starts Village music
			// locally.
			RpcSetMusicMode (GameMusicMode.Village);
		}

		public override void Update ()
		{
			base.Update ();
			UpdateMusicChannels ();
		}

		public void SetMusicMode(GameMusicMode newMusicMode)
		{
			if(PhotonNetwork.isMasterClient)
				photonView.RPC("RpcSetMusicMode", PhotonTargets.AllBufferedViaServer, newMusicMode);
		}

		void UpdateMusicChannels()
		{
			if (_currentMusicChannel == null || _currentMusicState == null)
				return;

			
			
			foreach (MusicChannel _channel in musicChannels)
			{
				// Lerp with t = deltaTime * 2 closes a fraction of the remaining gap each frame,
				// about 3.3% at 60 fps, so volume eases toward its target.
				_channel.audioSource.volume = Mathf.Lerp(_channel.audioSource.volume, _channel.isActiveChannel ? _currentMusicState.maxVolume : 0.0f, Time.deltaTime * 2.0f);
			}
		}

		[PunRPC]
		public void RpcSetMusicMode(GameMusicMode newMusicMode)
		{
			// With allowMusicOnClient off, client and lobby instances return before anything
			// changes.
			if (networkManager.networkMode == NetworkManager.NetworkMode.Client || networkManager.networkMode == NetworkManager.NetworkMode.Lobby)
			{
				if (!allowMusicOnClient)
				{
					return;
				}

			}

			gameMusicMode = newMusicMode;


			// Picks the first inactive channel. With channels A (active) and B, B becomes current
			// and A is cleared below; the next call picks A again, so two channels alternate.
			foreach (MusicChannel _channel in musicChannels)
			{
				if(!_channel.isActiveChannel)
				{
					_channel.isActiveChannel = true;
					_currentMusicChannel = _channel;
					break;
				}
			}


			foreach (MusicChannel _channel in musicChannels)
			{
				if(_channel != _currentMusicChannel)
				{
					_channel.isActiveChannel = false;
				}
			}


			// If no state matches, the clip and _currentMusicState stay as they were.
			foreach(MusicState state in musicStates)
			{
				if(state.musicMode == newMusicMode)
				{
					_currentMusicState = state;
					_currentMusicChannel.audioSource.clip = state.musicClip;
					_currentMusicChannel.audioSource.loop = state.loop;
					_currentMusicChannel.audioSource.Play();
				}
			}
		}


	}

}
