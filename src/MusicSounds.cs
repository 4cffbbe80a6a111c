/*
 * Wraps a set of hidden AudioSources, keyed "folder/name" and loaded from Resources, behind play,
 * stop and playlist controls. Setters push one value to every source and remember it for sources
 * loaded later. currentAudioName holds the key of the playing clip, with an empty string meaning
 * none. In playlist mode, Update must be called each frame so that a finished track hands over to
 * the next one, and the loop setting is parked in playListLoop until the mode ends.
 */
using System.Collections.Generic;
using UnityEngine;

public class MusicSounds {

	public float volume = 1.0f, pitch = 1.0f, panStereo = 0.0f;
	public Dictionary<string, AudioSource> audios = new Dictionary<string, AudioSource>();
	public float[] spectrum0 = new float[64], spectrum1 = new float[64];
	public bool mute, loop, exclusive, asPlayList, playListLoop;
	public List<string> playList = new List<string>();
	public int playListID;
	public string currentAudioName = "";
	public string folder;

    public MusicSounds(float vol=1.0f,bool muteAudio=false,bool loopAudio=false,bool exclusiveAudio=false) {
		volume = vol;
		mute = muteAudio; loop = loopAudio;
		exclusive = exclusiveAudio;
	}

	/// <summary>
	/// folder is overwritten on every call, while Play, Stop and AddToPlayList build keys from the
	/// latest folder, so clips loaded under an earlier folder stay in audios but can no longer be
	/// reached by name. New sources take the stored volume, mute and loop, but not pitch or pan.
	/// </summary>
	public void LoadFromRes(string folderStr,string[] fileNames) {
		folder = folderStr;
		foreach (string name in fileNames) {
			string path = folderStr + "/" + name;
			if (audios.ContainsKey(path)) {
				Debug.Log("Duplicate Audio: '" + path + "'!");
				continue;
            }
			AudioClip audio = Resources.Load<AudioClip>(path);
			GameObject obj = new GameObject(path);
			obj.hideFlags = HideFlags.HideInHierarchy;
			AudioSource source = obj.AddComponent<UnityEngine.AudioSource>();
			source.playOnAwake = false;
			source.loop = loop; source.mute = mute; source.volume = volume;
			source.clip = audio;
			audios[path] = source;
        }
    }

	public void AddToPlayList(string fileName) {
		playList.Add(folder + "/" + fileName);
	}

	public void SetVolume(float vol) {
		foreach (string key in audios.Keys) audios[key].volume = vol;
		volume = vol;
    }

	public void SetPan(float pan) {
		foreach (string key in audios.Keys) audios[key].panStereo = pan;
		panStereo = pan;
    }

	public void SetPitch(float p) {
		foreach (string key in audios.Keys) audios[key].pitch = p;
		pitch = p;
    }

	public void SetMute(bool muteAudio) {
		foreach (string key in audios.Keys) audios[key].mute = muteAudio;
		mute = muteAudio;
    }

	public void SetLoop(bool loopAudio) {
		foreach (string key in audios.Keys) audios[key].loop = loopAudio;
		loop = loopAudio;
    }

	public void Play(string audioName, bool setLoop=false) {
		string fullAudioName = folder + "/" + audioName;
		// Leaving playlist mode puts back the loop flag that PlayPlayList switched off on every
		// source.
		if (asPlayList) SetLoop(playListLoop);
		asPlayList = false;
		// A muted player ignores Play; in exclusive mode, asking for the clip already current and
		// still playing does not restart it.
		if (!audios.ContainsKey(fullAudioName) ||
			(currentAudioName == fullAudioName && exclusive && audios[fullAudioName].isPlaying) || mute)
			return;
		if (currentAudioName != "" && exclusive)
			audios[currentAudioName].Stop();
        // setLoop can only switch looping on for this source; false keeps whatever flag the source
        // already has.
        if (setLoop) audios[fullAudioName].loop = true;
		audios[fullAudioName].Play();
		currentAudioName = fullAudioName;
    }

	public void PlayPlayList() {
		if (playList.Count == 0 || mute) return;
		// Saving loop and then forcing it off makes each track end instead of repeating, which is
		// what lets Update advance; Stop and Play later restore the saved flag.
		playListID = 0; playListLoop = loop;
		string fullAudioName = playList[playListID];
		if (!audios.ContainsKey(fullAudioName)) return;
		if (currentAudioName != "")
			audios[currentAudioName].Stop();
		SetLoop(false);
		SetTrackIDSprite();
		audios[fullAudioName].Play();
		currentAudioName = fullAudioName;
		asPlayList = true;
	}

	public void Next() {
		if (playList.Count == 0 || mute || !asPlayList) return;
		if (currentAudioName != "")
			audios[currentAudioName].Stop();
		playListID++;
		// Both directions wrap: with three tracks, Next goes from 2 to 0 and Prev goes from 0 to
		// 2, so a playlist cycles for as long as Update keeps calling Next.
		if(playListID >= playList.Count) playListID = 0;
		audios[playList[playListID]].Play();
		currentAudioName = playList[playListID];
		SetTrackIDSprite();
	}

	public void Prev() {
		if(playList.Count == 0 || mute || !asPlayList) return;
		if(currentAudioName != "")
			audios[currentAudioName].Stop();
		playListID--;
		if(playListID < 0) playListID = playList.Count-1;
		audios[playList[playListID]].Play();
		currentAudioName = playList[playListID];
		SetTrackIDSprite();
	}

	public void Stop(string audioName="") {
		if(audioName == "") {
			if(currentAudioName == "") return;
			audios[currentAudioName].Stop();
		}
		else {
			string fullAudioName = folder + "/" + audioName;
			if(!audios.ContainsKey(fullAudioName)) return;
			audios[fullAudioName].Stop();
		}
		currentAudioName = "";
		if (asPlayList) SetLoop(playListLoop);
		asPlayList = false;
	}

	public void SetTrackIDSprite() {
	}

	public void CalcSpectrum() {
		if(currentAudioName == "") {
			for(int i=0;i<64;i++) spectrum0[i] = spectrum1[i] = 0.0f;
			return;
        }
		try {
			audios[currentAudioName].GetSpectrumData(spectrum0, 0, FFTWindow.Rectangular);
			audios[currentAudioName].GetSpectrumData(spectrum1, 1, FFTWindow.Rectangular);
		}
		catch {}
	}

	public (float left, float right) GetLevel() {
		if (currentAudioName == "")  return (0.0f,0.0f);
		float left = 0.0f, right = 0.0f;
		// Each level is the plain sum of that channel's 64 spectrum bins, with channel 0 as left
		// and channel 1 as right; an exception inside CalcSpectrum leaves the arrays holding their
		// previous values.
		CalcSpectrum();
		for (int i = 0; i < 64; i++) {
			left += spectrum0[i];
			right += spectrum1[i];
		}
		return (left, right);
	}

	public void Update() {
		if (asPlayList && !mute &&
			currentAudioName != "" && !audios[currentAudioName].isPlaying)
			Next();
    }

}
