using System.Collections.Generic;
using MelriLor.Core.Storage;
using UnityEngine;

/// <summary>
/// The dungeon's artifacts: one per row of the ArtifactDatabase, unlocked and levelled as the
/// inbox's relic rewards give them; each unlocked artifact sets its effect in the
/// CharacterEffectManager. An opponent's artifacts stand in for the player's while a PvP raid is
/// fought in their dungeon.
/// </summary>
public class ArtifactManager : MonoBehaviour, IDataLoadable, IProfileDelegate
{
	private const string ProfileKey = "Artifacts";

	private ArtifactDatabase m_artifactDatabase;
	private readonly List<Artifact> m_artifacts = new List<Artifact>();
	private Dictionary<Artifact, int> m_localLevels;

	public List<Artifact> Artifacts { get { return m_artifacts; } }

	public List<Artifact> OwnedArtifacts
	{
		get { return m_artifacts.FindAll(a => a.IsUnlocked); }
	}

	public void LoadData(IDataLoader loader)
	{
		loader.Load(ArtifactDatabase.ResourcesDataFile, ref m_artifactDatabase);

		m_artifacts.Clear();
		for (int i = 0; i < m_artifactDatabase.Count; i++)
		{
			m_artifacts.Add(new Artifact(m_artifactDatabase[i]));
		}
	}

	public Artifact GetArtifactByID(string id)
	{
		return m_artifacts.Find(a => a.Definition.ID == id);
	}

	/// <summary>
	/// Unlocks the artifact at level 1; an unlocked one is left as it is.
	/// </summary>
	public void UnlockArtifact(Artifact artifact)
	{
		if (!artifact.IsUnlocked)
		{
			artifact.Level = 1;
			OnArtifactChanged(artifact);
		}
	}

	/// <summary>
	/// Raises an unlocked artifact one level. False when it is locked or at its top level.
	/// </summary>
	public bool LevelArtifact(Artifact artifact)
	{
		if (!artifact.IsUnlocked || artifact.IsLevelMaxed)
		{
			return false;
		}

		artifact.Level++;
		OnArtifactChanged(artifact);
		return true;
	}

	private void OnArtifactChanged(Artifact artifact)
	{
		ApplyEffect(artifact);
		SingletonInstance<Profile>.Instance.QueueSave(this);
	}

	private static void ApplyEffect(Artifact artifact)
	{
		var effects = ManagerCollection.Get<CharacterEffectManager>();
		if (artifact.IsUnlocked)
		{
			effects.SetEffect(artifact, artifact.Definition.Effect, artifact.EffectValue);
		}
		else
		{
			effects.RemoveEffects(artifact);
		}
	}

	private void ApplyEffects()
	{
		foreach (Artifact artifact in m_artifacts)
		{
			ApplyEffect(artifact);
		}
	}

	/// <summary>
	/// Gives the artifacts the remote dungeon's levels (the rest are locked) until
	/// RestoreLocalDungeon. False when it names an artifact this game does not know.
	/// </summary>
	public bool LoadRemoteDungeon(AppServer.UserState userState)
	{
		if (m_localLevels == null)
		{
			m_localLevels = new Dictionary<Artifact, int>();
			foreach (Artifact artifact in m_artifacts)
			{
				m_localLevels[artifact] = artifact.Level;
				artifact.Level = 0;
			}
		}

		bool valid = true;
		if (userState.rel != null)
		{
			foreach (AppServer.Relic relic in userState.rel)
			{
				Artifact artifact = GetArtifactByID(relic.id);
				if (artifact == null)
				{
					DKCLog.Warning("Unknown artifact {0} in remote dungeon", relic.id);
					valid = false;
					continue;
				}
				artifact.Level = relic.lvl;
			}
		}

		ApplyEffects();
		return valid;
	}

	public void RestoreLocalDungeon()
	{
		if (m_localLevels == null)
		{
			return;
		}

		foreach (KeyValuePair<Artifact, int> pair in m_localLevels)
		{
			pair.Key.Level = pair.Value;
		}
		m_localLevels = null;
		ApplyEffects();
	}

	public void SaveUserState(out List<AppServer.Relic> relics)
	{
		relics = new List<AppServer.Relic>();
		foreach (Artifact artifact in OwnedArtifacts)
		{
			var relic = new AppServer.Relic();
			relic.id = artifact.Definition.ID;
			relic.lvl = artifact.Level;
			relics.Add(relic);
		}
	}

	/// <summary>
	/// Each artifact's level under its id; the player's own levels even during a remote dungeon.
	/// </summary>
	public void SaveProfile()
	{
		DictionaryValue value = KeyValueStorage.GrabDictionary(ProfileKey);
		value.BulkClear();
		foreach (Artifact artifact in m_artifacts)
		{
			int level = m_localLevels != null ? m_localLevels[artifact] : artifact.Level;
			value.BulkSet(artifact.Definition.ID, level);
		}
		value.FinishBulk();
	}

	public void LoadProfile()
	{
		DictionaryValue value;
		KeyValueStorage.TryGetKeyValue(ProfileKey, out value);
		foreach (Artifact artifact in m_artifacts)
		{
			artifact.Level = value != null ? value.Get<int>(artifact.Definition.ID) : 0;
		}
	}

	/// <summary>
	/// The effects are set once every manager is there to take them.
	/// </summary>
	public void PostLoadProfile()
	{
		ApplyEffects();
	}
}
