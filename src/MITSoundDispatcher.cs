/*
 * Plays music, interface sounds and named sound effects through one static instance. Effects are
 * kept in five category lists. Each category has its own pool of AudioSources, which Start adds to
 * this GameObject, and there is also one looping music source and one interface source. Awake
 * initialises every effect and Update counts down their cooldowns. The static PlayEffect overloads
 * find an effect by name, check the global sound gate, take an idle source from the matching pool
 * and let the effect play on it. The sound and music flags are static, saved in PlayerPrefs and
 * reported as statistics events except while a game state is loading.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class MITSoundDispatcher : MonoBehaviour
{
	public static MITSoundDispatcher instance;

	public static bool soundEnabled = true;

	public static bool musicEnabled = true;

	/// <summary>
	/// True only when sound is on, no game state is loading, and the idle reward window is either
	/// unassigned or hidden.
	/// </summary>
	private static bool soundAllowed
	{
		get
		{
			if (MITSoundDispatcher.soundEnabled && !MITGameController.instance.LoadingGameState && (!(MITUI.instance.idleRewardWindow != null) || !MITUI.instance.idleRewardWindow.activeSelf))
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Runs in Awake so that random weights are already normalised before any PlayEffect call can
	/// reach an effect.
	/// </summary>
	private void Awake()
	{
		MITSoundDispatcher.instance = this;
		using (List<MITSoundEffect>.Enumerator enumerator = this.common.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				enumerator.Current.Init();
			}
		}
		using (List<MITSoundEffect>.Enumerator enumerator = this.shots.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				enumerator.Current.Init();
			}
		}
		using (List<MITSoundEffect>.Enumerator enumerator = this.hits.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				enumerator.Current.Init();
			}
		}
		using (List<MITSoundEffect>.Enumerator enumerator = this.explosions.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				enumerator.Current.Init();
			}
		}
		using (List<MITSoundEffect>.Enumerator enumerator = this.engines.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				enumerator.Current.Init();
			}
		}
	}

	/// <summary>
	/// The music and interface sources are created here, so both stay null until Start has run;
	/// SetMusicEnabled and PlayEffect both cope with that.
	/// </summary>
	private void Start()
	{
		this.mMusicSource = base.gameObject.AddComponent<AudioSource>();
		this.SelectMusicClip();
		this.mMusicSource.loop = true;
		this.mMusicSource.playOnAwake = false;
		this.mGUISource = base.gameObject.AddComponent<AudioSource>();
		this.mGUISource.loop = false;
		this.mGUISource.playOnAwake = false;
		this.CreateAudioSources(this.commonSources);
		this.CreateAudioSources(this.shotsSources);
		this.CreateAudioSources(this.hitsSources);
		this.CreateAudioSources(this.explosionsSources);
		this.CreateAudioSources(this.enginesSources);
	}

	private void SelectMusicClip()
	{
		this.mMusicSource.clip = this.musicClips[UnityEngine.Random.Range(0, this.musicClips.Length)];
	}

	/// <summary>
	/// Only the length of each inspector list counts: every slot is overwritten with a new source
	/// on this GameObject, so a list of 4 entries becomes a pool of 4 fresh sources.
	/// </summary>
	private void CreateAudioSources(List<AudioSource> list)
	{
		for (int i = 0; i < list.Count; i++)
		{
			AudioSource audioSource = base.gameObject.AddComponent<AudioSource>();
			audioSource.loop = false;
			audioSource.playOnAwake = false;
			list[i] = audioSource;
		}
	}

	/// <summary>
	/// Ticks the cooldowns of every effect list, common effects included.
	/// </summary>
	private void Update()
	{
		for (int i = 0; i < this.common.Count; i++)
		{
			this.common[i].UpdateCooldown(Time.deltaTime);
		}
		for (int i = 0; i < this.shots.Count; i++)
		{
			this.shots[i].UpdateCooldown(Time.deltaTime);
		}
		for (int i = 0; i < this.hits.Count; i++)
		{
			this.hits[i].UpdateCooldown(Time.deltaTime);
		}
		for (int i = 0; i < this.explosions.Count; i++)
		{
			this.explosions[i].UpdateCooldown(Time.deltaTime);
		}
		for (int i = 0; i < this.engines.Count; i++)
		{
			this.engines[i].UpdateCooldown(Time.deltaTime);
		}
	}

	/// <summary>
	/// Changes only the static flags and leaves PlayerPrefs alone, so RestoreAllSounds can bring
	/// back the saved choices afterwards.
	/// </summary>
	public void DisableAllSounds()
	{
		MITSoundDispatcher.soundEnabled = false;
		MITSoundDispatcher.musicEnabled = false;
		this.mMusicSource.Stop();
	}

	/// <summary>
	/// Reloads the saved flags and plays music again only when it is saved as on.
	/// </summary>
	public void RestoreAllSounds()
	{
		this.SetSoundEnabled(PlayerPrefs.GetInt("com.cyronor.tapodyssey.SoundEnabled", 1) > 0);
		this.SetMusicEnabled(PlayerPrefs.GetInt("com.cyronor.tapodyssey.MusicEnabled", 1) > 0);
		if (!this.mMusicSource.isPlaying)
		{
			this.SelectMusicClip();
		}
		if (MITSoundDispatcher.musicEnabled)
			this.mMusicSource.Play();
	}

	/// <summary>
	/// Saves the flag but does not stop effects that are already playing; playback is gated on the
	/// next PlayEffect or PlaySound call.
	/// </summary>
	public void SetSoundEnabled(bool value)
	{
		MITSoundDispatcher.soundEnabled = value;
		PlayerPrefs.SetInt("com.cyronor.tapodyssey.SoundEnabled", MITSoundDispatcher.soundEnabled ? 1 : 0);
		if (!MITGameController.instance.LoadingGameState)
		{
			Statistics.TrackEvent("Sound", value ? "on" : "off");
		}
	}

	public void SetMusicEnabled(bool value)
	{
		MITSoundDispatcher.musicEnabled = value;
		PlayerPrefs.SetInt("com.cyronor.tapodyssey.MusicEnabled", MITSoundDispatcher.musicEnabled ? 1 : 0);
		if (!MITGameController.instance.LoadingGameState)
		{
			Statistics.TrackEvent("Music", value ? "on" : "off");
		}
		// Before Start there is no music source, so the call only stores the flag and the
		// preference.
		if (this.mMusicSource != null)
		{
			if (MITSoundDispatcher.musicEnabled)
			{
				// A new random clip is picked only when nothing is playing; turning music on while
				// it plays calls Play on the same clip.
				if (!this.mMusicSource.isPlaying)
				{
					this.SelectMusicClip();
				}
				this.mMusicSource.Play();
				return;
			}
			this.mMusicSource.Stop();
		}
	}

	/// <summary>
	/// Returns the first effect in the category list whose name matches, or null when the category
	/// has no list here or no name matches.
	/// </summary>
	public static MITSoundEffect GetEffect(string eff, MITSoundEffectType type)
	{
		MITSoundEffect effect = null;
		List<MITSoundEffect> list = null;
		switch (type)
		{
		case MITSoundEffectType.Common:
			list = MITSoundDispatcher.instance.common;
			break;
		case MITSoundEffectType.Shot:
			list = MITSoundDispatcher.instance.shots;
			break;
		case MITSoundEffectType.Hit:
			list = MITSoundDispatcher.instance.hits;
			break;
		case MITSoundEffectType.Explosion:
			list = MITSoundDispatcher.instance.explosions;
			break;
		case MITSoundEffectType.Engine:
			list = MITSoundDispatcher.instance.engines;
			break;
		}
		if (list == null)
		{
			return null;
		}
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i].name == eff)
			{
				effect = list[i];
				break;
			}
		}
		return effect;
	}

	/// <summary>
	/// Searches common, shots, hits, explosions and engines in that order, so when a name appears
	/// in several lists the earlier list wins.
	/// </summary>
	public static MITSoundEffect GetEffect(string eff)
	{
		MITSoundEffect effect = MITSoundDispatcher.FindEffect(eff, MITSoundDispatcher.instance.common);
		if (effect != null)
		{
			return effect;
		}
		effect = MITSoundDispatcher.FindEffect(eff, MITSoundDispatcher.instance.shots);
		if (effect != null)
		{
			return effect;
		}
		effect = MITSoundDispatcher.FindEffect(eff, MITSoundDispatcher.instance.hits);
		if (effect != null)
		{
			return effect;
		}
		effect = MITSoundDispatcher.FindEffect(eff, MITSoundDispatcher.instance.explosions);
		if (effect != null)
		{
			return effect;
		}
		effect = MITSoundDispatcher.FindEffect(eff, MITSoundDispatcher.instance.engines);
		if (effect != null)
		{
			return effect;
		}
		return null;
	}

	/// <summary>
	/// Same as the first half of RestoreAllSounds; SetMusicEnabled itself starts or stops the music
	/// here.
	/// </summary>
	public void RestoreMusicSettings()
	{
		this.SetSoundEnabled(PlayerPrefs.GetInt("com.cyronor.tapodyssey.SoundEnabled", 1) > 0);
		this.SetMusicEnabled(PlayerPrefs.GetInt("com.cyronor.tapodyssey.MusicEnabled", 1) > 0);
	}

	private static MITSoundEffect FindEffect(string name, List<MITSoundEffect> effects)
	{
		for (int i = 0; i < effects.Count; i++)
		{
			if (effects[i].name == name)
			{
				return effects[i];
			}
		}
		return null;
	}

	public static void PlayEffect(string eff_name, MITSoundEffectType eff_type)
	{
		if (!MITSoundDispatcher.soundAllowed)
		{
			return;
		}
		MITSoundEffect effect = MITSoundDispatcher.GetEffect(eff_name, eff_type);
		if (effect != null)
		{
			MITSoundDispatcher.PlayEffect(effect);
		}
	}

	public static void PlayEffect(string eff_name)
	{
		if (!MITSoundDispatcher.soundAllowed)
		{
			return;
		}
		MITSoundEffect effect = MITSoundDispatcher.GetEffect(eff_name);
		if (effect != null)
		{
			MITSoundDispatcher.PlayEffect(effect);
		}
	}

	public static void PlayEffect(MITSoundEffect eff)
	{
		if (!MITSoundDispatcher.soundAllowed)
		{
			return;
		}
		// Effects still carrying the default name "new_effect", or with an empty name, are treated
		// as unconfigured and skipped.
		if (eff == null || eff.name == "new_effect" || string.IsNullOrEmpty(eff.name))
		{
			return;
		}
		// GetFreeAudioSource falls back to the interface source, so this is null only before Start
		// has created that source.
		MITSoundDispatcher.instance.curSource = MITSoundDispatcher.instance.GetFreeAudioSource(eff.type);
		if (MITSoundDispatcher.instance.curSource == null)
		{
			return;
		}
		eff.Play(MITSoundDispatcher.instance.curSource);
		MITSoundDispatcher.instance.curSource = null;
	}

	/// <summary>
	/// Returns the first idle source in the category's pool. When all are busy, or the type matches
	/// no case, it hands back the interface source, so the effect then plays there.
	/// </summary>
	public AudioSource GetFreeAudioSource(MITSoundEffectType type = MITSoundEffectType.Common)
	{
		List<AudioSource> list = null;
		switch (type)
		{
		case MITSoundEffectType.Common:
			list = this.commonSources;
			break;
		case MITSoundEffectType.Shot:
			list = this.shotsSources;
			break;
		case MITSoundEffectType.Hit:
			list = this.hitsSources;
			break;
		case MITSoundEffectType.Explosion:
			list = this.explosionsSources;
			break;
		case MITSoundEffectType.Engine:
			list = this.enginesSources;
			break;
		}
		if (list != null)
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (!list[i].isPlaying)
				{
					return list[i];
				}
			}
		}
		return this.mGUISource;
	}

	public List<MITSoundEffect> common = new List<MITSoundEffect>();

	public List<MITSoundEffect> shots = new List<MITSoundEffect>();

	public List<MITSoundEffect> hits = new List<MITSoundEffect>();

	public List<MITSoundEffect> explosions = new List<MITSoundEffect>();

	public List<MITSoundEffect> engines = new List<MITSoundEffect>();

	public AudioClip[] musicClips;

	public AudioClip panelShowClip;

	public AudioClip panelHideClip;

	public AudioClip tutorialShowClip;

	public AudioClip tutorialHideClip;

	/// <summary>
	/// Entries assigned in the inspector are replaced in Start; only the list sizes matter.
	/// </summary>
	[Space]
	public List<AudioSource> commonSources = new List<AudioSource>();

	public List<AudioSource> shotsSources = new List<AudioSource>();

	public List<AudioSource> hitsSources = new List<AudioSource>();

	public List<AudioSource> explosionsSources = new List<AudioSource>();

	public List<AudioSource> enginesSources = new List<AudioSource>();

	private AudioSource curSource;

	private AudioSource mMusicSource;

	private AudioSource mGUISource;

	/// <summary>
	/// Checks only soundEnabled and not soundAllowed, so these clips still play during loading or
	/// while the idle reward window is open; PlayOneShot lets clips overlap on the one source.
	/// </summary>
	public void PlaySound(AudioClip clip)
	{
		if (MITSoundDispatcher.soundEnabled)
		{
			this.mGUISource.PlayOneShot(clip);
		}
	}
}
