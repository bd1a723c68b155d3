/*
 * Spawns SpellVisual instances for an ongoing effect and tracks them so they can be ended later.
 * SpawnSpellVisuals finds the data entry, filters its templates by trigger and duplicate rules,
 * works out the locations, and instantiates and begins one visual per location. Each instance is
 * tracked under the effect when the effect is actually ongoing, and under its caster otherwise.
 * End, EndVisualsForCaster and EndVisualsForTarget kill tracked instances. Destroyed instances are
 * removed from the tracking lists during duplicate checks.
 */
using Clicker.Core;
using System.Collections.Generic;
using UnityEngine;

public class SpellVisualsManager : MonoBehaviour
{
    /// <summary>
    /// Keeps the prefab next to its clone, so duplicate checks can compare prefab references, since
    /// every clone is a different object.
    /// </summary>
    private struct LiveVisual
    {
        public SpellVisual Template;
        public SpellVisual Instance;

        public LiveVisual(SpellVisual template, SpellVisual instance)
        {
            Template = template;
            Instance = instance;
        }
    }

    [SerializeField]
    private SpellVisualCollection m_spellVisualsData;

    /// <summary>
    /// Visuals of effects that are actually ongoing. Ended through End or EndVisualsForTarget.
    /// </summary>
    private Dictionary<OngoingEffect, List<LiveVisual>> m_spawnedVisualsByEffect = new Dictionary<OngoingEffect, List<LiveVisual>>();
    /// <summary>
    /// Visuals of effects that are not actually ongoing, grouped by caster. Ended through
    /// EndVisualsForCaster.
    /// </summary>
    private Dictionary<ISpellCaster, List<LiveVisual>> m_spawnedVisualsByCaster = new Dictionary<ISpellCaster, List<LiveVisual>>();
    /// <summary>
    /// Scratch list that is cleared and refilled for each template, so no new list is made per
    /// spawn. It is only valid inside one template's loop pass.
    /// </summary>
    private List<ISpellLocation> m_tempSpellLocation = new List<ISpellLocation>();

    /// <summary>
    /// Makes the list for a key the first time that key is used, then appends the prefab and
    /// instance pair.
    /// </summary>
    private void AddToDictionary<T>(Dictionary<T, List<LiveVisual>> dict, T key, SpellVisualTemplateData template, SpellVisual value)
    {
        List<LiveVisual> vals = null;
        if(!dict.TryGetValue(key, out vals))
        {
            vals = new List<LiveVisual>();
            dict[key] = vals;
        }

        vals.Add(new LiveVisual(template.Template, value));
    }

    /// <summary>
    /// Kills every instance still alive, then removes the whole key. Kill may wait for an
    /// animation, so an instance can outlive its tracking entry.
    /// </summary>
    private void KillFromDictionary<T>(Dictionary<T, List<LiveVisual>> dict, T key)
    {
        List<LiveVisual> visualsForOngoingEffect;
        if(dict.TryGetValue(key, out visualsForOngoingEffect))
        {
            for(int i = 0; i < visualsForOngoingEffect.Count; ++i)
            {
                LiveVisual current = visualsForOngoingEffect[i];
                if(current.Instance != null)
                {
                    visualsForOngoingEffect[i].Instance.Kill();
                }
            }
            dict.Remove(key);
        }
    }

    /// <summary>
    /// The dictionary is chosen by Id: an Id above 0 searches the by-effect dictionary, and any
    /// other Id searches the by-caster list.
    /// </summary>
    private bool HasLiveVisualForEffect(OngoingEffect ongoingEffect, SpellVisualTemplateData templateData)
    {
        bool visualAlreadyAdded = false;
        List<LiveVisual> currentSpellVisuals = null;
        if (ongoingEffect.Id > 0)
        {
            m_spawnedVisualsByEffect.TryGetValue(ongoingEffect, out currentSpellVisuals);
        }
        else
        {
            m_spawnedVisualsByCaster.TryGetValue(ongoingEffect.Caster, out currentSpellVisuals);
        }

        if (currentSpellVisuals != null)
        {
            // The loop walks backwards so RemoveAt does not skip the next entry. A destroyed Unity
            // object compares equal to null, so dead visuals are dropped here.
            for (int i = currentSpellVisuals.Count - 1; i >= 0; --i)
            {
                LiveVisual visual = currentSpellVisuals[i];
                if (visual.Instance == null)
                {
                    // Remove destroyed SpellVisuals from tracking list
                    currentSpellVisuals.RemoveAt(i);
                }
            }

            for (int i = 0; i < currentSpellVisuals.Count; ++i)
            {
                if (currentSpellVisuals[i].Template == templateData.Template)
                {
                    visualAlreadyAdded = true;
                    break;
                }
            }
        }

        return visualAlreadyAdded;
    }

    /// <summary>
    /// Same lookup and pruning as the overload above, but a match also needs an instance whose
    /// target equals the given location.
    /// </summary>
    private bool HasLiveVisualForEffect(OngoingEffect ongoingEffect, SpellVisualTemplateData templateData, ISpellLocation location)
    {
        bool visualAlreadyAdded = false;
        List<LiveVisual> currentSpellVisuals = null;
        if (ongoingEffect.Id > 0)
        {
            m_spawnedVisualsByEffect.TryGetValue(ongoingEffect, out currentSpellVisuals);
        }
        else
        {
            m_spawnedVisualsByCaster.TryGetValue(ongoingEffect.Caster, out currentSpellVisuals);
        }

        if (currentSpellVisuals != null)
        {
            for (int i = currentSpellVisuals.Count - 1; i >= 0; --i)
            {
                LiveVisual visual = currentSpellVisuals[i];
                if (visual.Instance == null)
                {
                    // Remove destroyed SpellVisuals from tracking list
                    currentSpellVisuals.RemoveAt(i);
                }
            }
            for (int i = 0; i < currentSpellVisuals.Count; ++i)
            {
                LiveVisual visual = currentSpellVisuals[i];
                if (visual.Template == templateData.Template && visual.Instance != null && visual.Instance.Target.Equals(location))
                {
                    visualAlreadyAdded = true;
                    break;
                }
            }
        }

        return visualAlreadyAdded;
    }

    public void End(OngoingEffect ongoingEffect)
    {
        KillFromDictionary(m_spawnedVisualsByEffect, ongoingEffect);
    }

    public void EndVisualsForCaster(ISpellCaster caster)
    {
        KillFromDictionary(m_spawnedVisualsByCaster, caster);
    }

    /// <summary>
    /// Only the by-effect dictionary is searched. Targets are matched by reference. Killed entries
    /// are removed, and the list stays in the dictionary even when it is left empty.
    /// </summary>
    public void EndVisualsForTarget(OngoingEffect ongoingEffect, ISpellTarget target)
    {
        List<LiveVisual> visualsForEffect;
        if (m_spawnedVisualsByEffect.TryGetValue(ongoingEffect, out visualsForEffect))
        {
            for (int i = visualsForEffect.Count - 1; i >= 0; --i)
            {
                LiveVisual visual = visualsForEffect[i];
                if (visual.Instance != null && visual.Instance.Target == target)
                {
                    visual.Instance.Kill();
                    visualsForEffect.RemoveAt(i);
                }
            }
        }
    }

    public void SpawnSpellVisuals(OngoingEffect ongoingEffect, ISpellTarget target, SpellVisualTriggers trigger, string text)
    {
        // Nothing is spawned until the environment manager exists and is initialised, because
        // placement depends on its floors.
        if (SingletonInstance<EnvironmentManager>.Instance == null || !EnvironmentManager.IsInitialised)
        {
            return;
        }

        // The effect definition's ID is tried first. If it has no entry, the spell definition's ID
        // is tried.
        SpellVisualsData spellVisualsData = m_spellVisualsData.GetDefinitionByStringId(ongoingEffect.Definition.ID, false) ?? m_spellVisualsData.GetDefinitionByStringId(ongoingEffect.SpellDefinition.ID, false);

        if (spellVisualsData != null)
        {
            for (int i = 0; i < spellVisualsData.Templates.Count; ++i)
            {
                SpellVisualTemplateData visuals = spellVisualsData.Templates[i];

                // This runs before the trigger filter, so every template in the entry plays its
                // cast sound on BeginEffect_Caster, even templates that are then skipped.
                if (trigger == SpellVisualTriggers.BeginEffect_Caster)
                {
                    Transform parentTransform;
                    Vector3 position = DeterminePosition(out parentTransform, visuals, ongoingEffect.Caster);
                    ManagerCollection.Get<SoundManager>().Play3DSoundType(visuals.SpellCastSound, position);
                }

                if (visuals.Trigger != trigger)
                {
                    continue;
                }

                // if disallowed multiple and we are currently, just go by
                if (!visuals.AllowMultiplePerCaster && HasLiveVisualForEffect(ongoingEffect, visuals))
                {
                    continue;
                }

                m_tempSpellLocation.Clear();

                List<ISpellLocation> spellLocations = m_tempSpellLocation;

                switch (visuals.Target)
                {
                    case SpellVisualTargets.Caster:
                        spellLocations.Add(ongoingEffect.Caster);
                        break;
                    case SpellVisualTargets.Room:
                        spellLocations.Add(FloorSpellLocations.GetLocation(ongoingEffect.CastEnvironmentIndex, ongoingEffect.CastRoomIndex));
                        break;
                    case SpellVisualTargets.CurrentRoom:
                        {
                            spellLocations.Add(new FollowFloorSpellLocation(ongoingEffect.Caster));
                            break;
                        }
                    case SpellVisualTargets.Targets:
                        spellLocations.Add(target);
                        break;
                    case SpellVisualTargets.AllRooms:
                        // Floor indices run from -1, or from 0 for UI templates, up to
                        // MaxGeneratorsPerGroup - 1. For example, a maximum of 5 gives indices -1
                        // to 4, which is six locations for a non-UI template.
                        int numGenerators = ManagerCollection.Get<CurrencyGeneratorManager>().MaxGeneratorsPerGroup;
                        for (int floorIdx = visuals.UI ? 0 : -1; floorIdx < numGenerators; ++floorIdx)
                        {
                            spellLocations.Add(FloorSpellLocations.GetLocation(ongoingEffect.CastEnvironmentIndex, floorIdx));
                        }
                        break;
                }

                for (int j = 0; j < spellLocations.Count; ++j)
                {
                    ISpellLocation location = spellLocations[j];

                    // Null locations are skipped.
                    if (location == null)
                    {
                        continue;
                    }

                    if (!visuals.AllowMultiplePerTarget && HasLiveVisualForEffect(ongoingEffect, visuals, location))
                    {
                        continue;
                    }

                    SpellVisual visualInstance = null;

                    Transform parentTransform;
                    // This is the same placement rule that SpellVisual.Update uses, without the
                    // prefab offsets. Update adds those on its next frame.
                    Vector3 position = DeterminePosition(out parentTransform, visuals, location);

                    visualInstance = Instantiate(visuals.Template, position, Quaternion.identity, parentTransform);
                    // Reparenting without keeping world position, then setting localPosition,
                    // makes the computed position local to the floor's container.
                    visualInstance.transform.SetParent(parentTransform, false);
                    visualInstance.transform.localPosition = position;

                    if (visualInstance == null)
                    {
                        continue;
                    }
                    // The scale is set in both branches, so a pooled or prefab scale is never
                    // carried over.
                    if (visuals.CanBeFlipped && ongoingEffect.Caster is Raider)
                    {
                        visualInstance.transform.localScale = new Vector3(-1, 1, 1);
                    }
                    else
                    {
                        visualInstance.transform.localScale = Vector3.one;
                    }

                    // Begin must follow instantiation so the visual has its target before its
                    // first Update.
                    visualInstance.Begin(location, visuals.UI, text);

                    ManagerCollection.Get<SoundManager>().Play3DSoundType(visuals.HitSound, visualInstance.transform.position);

                    // This must match the keys that End and EndVisualsForCaster use, or the
                    // instance is never killed through them.
                    if (ongoingEffect.IsActuallyOngoing())
                    {
                        AddToDictionary(m_spawnedVisualsByEffect, ongoingEffect, visuals, visualInstance);
                    }
                    else
                    {
                        AddToDictionary(m_spawnedVisualsByCaster, ongoingEffect.Caster, visuals, visualInstance);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Finds the floor from the location's room and returns the container origin for UI templates.
    /// For other templates it interpolates between the raid locators by RoomPosition, and it also
    /// returns the parent transform.
    /// </summary>
    private Vector3 DeterminePosition(out Transform parentTransform, SpellVisualTemplateData data, ISpellLocation location)
    {
        Vector3 positionToReturn;
        IFloor floor = EnvironmentManager.GetFloor(location.RoomIndex);
        if (data.UI)
        {
            parentTransform = floor.RoomUIContainer;
            positionToReturn = Vector3.zero;
        }
        else
        {
            Vector3 start = floor.RaidLocators.StartLocator.localPosition;
            Vector3 end = floor.RaidLocators.EndLocator.localPosition;

            parentTransform = floor.RaidLocators.transform;

            positionToReturn = Vector3.Lerp(start, end, location.RoomPosition);
        }
        return positionToReturn;
    }

    /// <summary>
    /// Returns null when no entry exists for the ID. Otherwise the icon getter may log a warning
    /// and still return null.
    /// </summary>
    public Sprite GetSpellIcon(string spellId)
    {
        SpellVisualsData spellVisualsData = m_spellVisualsData.GetDefinitionByStringId(spellId, false);
        if (spellVisualsData != null)
        {
            return spellVisualsData.SpellIcon;
        }
        return null;
    }
}
