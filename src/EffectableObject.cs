/*
 * Keeps a list of battle effects on a game object. New effects are filtered through activity,
 * invulnerability, element and genre immunity and effect-relation rules, then ticked each frame
 * and killed on disable, death or deactivation. Separately, it manages a priority-sorted stack of
 * named color mods: they are merged and written into per-renderer material copies, and the
 * original shared materials are swapped back on reset. Awake must run before any color call, since
 * it builds the copies and caches the shader property IDs. OnDisable restores immunities and
 * clears effects and colors, so the next enable starts fresh. Durations of added effects are
 * scaled by a fading multiplier and by the owning character's elemental resistance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EffectableObject : MonoBehaviour, IEffectable, IEffectImmune, IChangeColorMod, IActive, IDeath, IBallHit
    {

        /// <summary>
        /// Add appends to this list, and Update, OnBallHit and the lookup methods read it in that
        /// same insertion order.
        /// </summary>
        protected List<BattleEffect> list = new List<BattleEffect>();

        [HideInInspector]
        public BattleEffectGenre immunedBattleEffect;
        /// <summary>
        /// An effect whose Element is in this list is killed in Add without ever being listed.
        /// </summary>
        public List<ElementType> immunedElementType;

        /// <summary>
        /// Every effectDurationFadeInterval seconds the fade coroutine multiplies the duration
        /// multiplier by this factor, floored at 0.3. With 0.7 and 30 s it reads 0.7 after 30 s,
        /// 0.49 after 60 s, 0.343 after 90 s and 0.3 from 120 s on.
        /// </summary>
        public float effectDurationFadeMultiplier = 0.7f;
        public float effectDurationFadeInterval = 30f;

        /// <summary>
        /// Renderers that receive tint. An empty array is replaced in Awake by every renderer on
        /// this object and its children, and null entries are skipped wherever the array is walked.
        /// </summary>
        public Renderer[] tintRenderers;
        /// <summary>
        /// originalMats[i] holds the shared material of tintRenderers[i], and tintMats[i] holds a
        /// private copy of it that color mods edit; both arrays use the same indices as
        /// tintRenderers.
        /// </summary>
        protected Material[] originalMats;
        protected Material[] tintMats;

        [Header("Color CHange")]
        public bool canApplyColorChange = true;
        /// <summary>
        /// Kept in ascending priority order, so the last entry has the highest priority; names stay
        /// unique because PushColorChange replaces a mod that has the same name.
        /// </summary>
        public List<EffectableObjectColorMod> colorModList = new List<EffectableObjectColorMod>();

        /// <summary>
        /// Merged result of all color mods, cleared by ResetTempColorMod before each merge.
        /// </summary>
        private EffectableObjectColorMod tempColorMod;
        /// <summary>
        /// Shader property IDs cached in Awake so material calls avoid string lookups; they are set
        /// only when the color branch of Awake runs.
        /// </summary>
        private int colorID;
        private int additiveColorID;
        private int rimColorID;
        private int rimPowerID;
        private int grayScaleID;

        private IInvulnerable invulnerable;

        public bool IgnoreToHeroEffect { get; set; }
        public bool IgnoreToZombieEffect { get; set; }

        /// <summary>
        /// Snapshot of the inspector immunity taken in Awake and restored in OnDisable, so
        /// immunities added at runtime do not outlive a disable.
        /// </summary>
        private BattleEffectGenre initImmunedBattleEffects;
        private InfoQueue infoQueue;

        /// <summary>
        /// Scales the durations of effects marked durationFade in Add; it starts at 1 and is reset
        /// to 1 on both enable and disable.
        /// </summary>
        private float effectDurationMultiplier = 1;
        private Coroutine durationFadeCoroutine;
        private IAttributeContainerReference<Character> characterRef; // this is a nullable character reference, and serve characters with elemental resistance

        //static event
        public static event System.Action<EffectableObject, BattleEffect> OnBattleEffectAdded;        

        //unity method

        private void Awake()
        {

            // Color setup runs only when tinting is enabled; otherwise the material arrays stay
            // null and the color methods return early on their canApplyColorChange checks.
            if (tintRenderers != null && canApplyColorChange)
            {
                if (tintRenderers.Length == 0)
                {
                    // GetComponentsInChildren also returns renderers on this object itself.
                    tintRenderers = GetComponentsInChildren<Renderer>();
                }

                int size = tintRenderers.Length;
                tintMats = new Material[size];
                originalMats = new Material[size];

                for (int i = 0; i < size; i++)
                {
                    if (tintRenderers[i] != null)
                    {
                        InstantiateBackupMaterial(i);
                    }

                    // Hooking the element renderer lets this object rebuild its material backups
                    // whenever that renderer's element switches.
                    ElementRenderer elementRenderer = tintRenderers[i] != null ? tintRenderers[i].GetComponent<ElementRenderer>() : null;
                    if (elementRenderer != null)
                    {
                        elementRenderer.delegateOnRendererElementChanged = OnElementRendererChanged;
                    }
                }

                colorID = Shader.PropertyToID("_Color");
                additiveColorID = Shader.PropertyToID("_AdditiveColor");
                rimColorID = Shader.PropertyToID("_RimColor");
                rimPowerID = Shader.PropertyToID("_RimPower");
                grayScaleID = Shader.PropertyToID("_GrayScale");

            }

            // These lookups are made once, so components added to the object later are not seen.
            invulnerable = GetComponent<IInvulnerable>();
            initImmunedBattleEffects = immunedBattleEffect;
            infoQueue = GetComponent<InfoQueue>();
            characterRef = GetComponent<IAttributeContainerReference<Character>>();
        }

        private void OnEnable()
        {
            // Each enable restarts the duration fade from full length.
            effectDurationMultiplier = 1;
        }
        private void OnElementRendererChanged(ElementRenderer elementRenderer, ElementType element)
        {
            // The renderer's material has changed, so new originals and copies are taken from it
            // and the copies are set back to original values. The copies reach the renderers only
            // when ApplyTempColorMod runs again.
            InitBackupMaterial();
            ResetTempColorMod();
        }
        private void InstantiateBackupMaterial(int id)
        {
            if (id < tintRenderers.Length)
            {
                // sharedMaterial may be used by other renderers, so it is kept untouched as the
                // restore target and only the copy made with new Material is edited.
                Material originMat = tintRenderers[id].sharedMaterial;
                originalMats[id] = originMat;

                Material matClone = new Material(originMat);
                tintMats[id] = matClone;
            }
        }
        private void OnDisable()
        {
            IgnoreToHeroEffect = false;
            IgnoreToZombieEffect = false;
            // Stops the duration fade coroutine, along with any other coroutine on this component,
            // before effects and colors are cleared.
            StopAllCoroutines();
            KillAll();
            ResetColorChange();
            immunedBattleEffect = initImmunedBattleEffects;
            ImmuneToAllEffects = false;
            effectDurationMultiplier = 1;
        }

        //properties

        public List<BattleEffect> List => list;

        //IEnumerator

        private IEnumerator EffectDurationFadeCoroutine()
        {
            // The condition is checked only before each wait, so the loop ends at the first check
            // after the object is deactivated.
            while (IsActivated)
            {
                yield return new WaitForSeconds(effectDurationFadeInterval);

                effectDurationMultiplier *= effectDurationFadeMultiplier;
                // Keeps the multiplier at or above 0.3 however many intervals pass.
                effectDurationMultiplier = Mathf.Max(0.3f, effectDurationMultiplier);
            }
        }

        //color backup
        public void InitBackupMaterial()
        {
            // Rebuilds both backup arrays from the renderers' current shared materials, and each
            // call creates new material copies.
            for (int i = 0; i < tintRenderers.Length; i++)
            {
                if (tintRenderers[i] != null)
                {
                    InstantiateBackupMaterial(i);
                }
            }
        }

        //IActive
        private bool isActive;
        public void SetActive(bool active)
        {
            isActive = active;

            if (active)
            {
            }
            else
            {
                // When an object outside the enemy layer is deactivated, effects sent by a Zombie
                // are killed and effects from other senders stay.
                if (!CustomMethods.HasLayer(gameObject, GlobalSettings.enemyLayer))
                {
                    KillAll(be => be.Sender is Zombie);
                }
            }
        }

        /// <summary>
        /// Add and CanAddEffect consult this flag, and the duration fade loop keeps running only
        /// while it is true.
        /// </summary>
        public bool IsActivated => isActive;

        #region Color Mod

        /// <summary>
        /// Apply the topmost colormod
        /// </summary>
        private void ApplyColorMod()
        {
            if (!canApplyColorChange)
            {
                return;
            }

            if (tintRenderers == null)
            {
                return;
            }

            // Starting from reset copies means only the properties that some mod changes will
            // differ from the originals.
            ResetTempColorMod();
            // Walking in ascending priority lets each later, higher-priority mod overwrite earlier
            // values, so each property takes the value of the highest-priority mod that changes
            // it. Grayscale is on if any mod sets it. For example, priority 1 with main red and
            // priority 5 with main blue gives blue.
            for (int i = 0; i < colorModList.Count; i++)
            {
                if (colorModList[i].changeMain)
                {
                    tempColorMod.changeMain = true;
                    tempColorMod.main = colorModList[i].main;
                }

                if (colorModList[i].changeAdditive)
                {
                    tempColorMod.changeAdditive = true;
                    tempColorMod.additive = colorModList[i].additive;
                }

                if (colorModList[i].rim.changeRim)
                {
                    // The whole rim block, color and power together, is taken from a single mod.
                    tempColorMod.rim = colorModList[i].rim;
                }

                if (colorModList[i].grayScale)
                {
                    tempColorMod.grayScale = true;
                }
            }

            ApplyTempColorMod();
        }

        /// <summary>
        /// Manages the added colormod of an effecable object, append the newly added colormod to the top of the stack and apply to this object
        /// </summary>
        /// <param name="colorMod"></param>
        public void PushColorChange(EffectableObjectColorMod colorMod)
        {
            if (!canApplyColorChange)
            {
                return;
            }

            if (tintRenderers == null)
            {
                return;
            }

            bool emptySlot = true;

            for (int i = 0; i < colorModList.Count; i++)
            {
                // A mod with the same name is replaced in place and keeps its current position;
                // the list is resorted only when a new name is appended.
                if (colorModList[i].name == colorMod.name)
                {
                    emptySlot = false;
                    colorModList[i] = colorMod;
                    break;
                }
            }

            if (emptySlot)
            {
                colorModList.Add(colorMod);
                // List.Sort is not stable, so mods of equal priority can end up in either order,
                // and that order decides which of them wins in ApplyColorMod.
                colorModList.Sort(SortColorModeMethod);
            }

            // Every push re-merges the whole list rather than layering only the new mod on top.
            ApplyColorMod();
        }
        /// <summary>
        /// Orders by ascending priority. For priorities 2 and 7 it returns -1, putting 2 first and
        /// 7 last, where ApplyColorMod gives it the final say.
        /// </summary>
        private int SortColorModeMethod(EffectableObjectColorMod a, EffectableObjectColorMod b)
        {
            if (a.priority < b.priority)
            {
                return -1;
            }

            if (a.priority == b.priority)
            {
                return 0;
            }

            return 1;
        }

        /// <summary>
        /// Remove a colormod from the stack and then reapplied back the remaining colormods
        /// </summary>
        /// <param name="name"></param>
        public void RemoveColorChange(string name)
        {
            if (!canApplyColorChange)
            {
                return;
            }

            if (tintRenderers == null)
            {
                return;
            }

            int index = colorModList.FindIndex(mod => mod.name == name);
            if (index > -1)
            {
                // Removing the only mod is handled as clearing all of them.
                if (colorModList.Count == 1)
                {
                    ResetColorChange();
                    return;
                }

                // Putting the original shared materials back first means the renderers show
                // unmodified materials while the copies are recomputed.
                ResetToOriginalMaterial();
                ResetTempColorMod();

                // Walking from the top, highest priority first, each property is taken from the
                // first remaining mod that changes it. This matches the ascending merge in
                // ApplyColorMod, with the removed index skipped.
                for (int i = colorModList.Count - 1; i >= 0; i--)
                {
                    if (i == index)
                    {
                        continue;
                    }

                    if (!tempColorMod.changeMain)
                    {
                        if (colorModList[i].changeMain)
                        {
                            tempColorMod.changeMain = true;
                            tempColorMod.main = colorModList[i].main;
                        }
                    }

                    if (!tempColorMod.changeAdditive)
                    {
                        if (colorModList[i].changeAdditive)
                        {
                            tempColorMod.changeAdditive = true;
                            tempColorMod.additive = colorModList[i].additive;
                        }
                    }

                    if (!tempColorMod.rim.changeRim)
                    {
                        if (colorModList[i].rim.changeRim)
                        {
                            tempColorMod.rim = colorModList[i].rim;
                        }
                    }

                    if (!tempColorMod.grayScale)
                    {
                        if (colorModList[i].grayScale)
                        {
                            tempColorMod.grayScale = true;
                        }
                    }
                }
                ApplyTempColorMod();

                // The mod is removed only after the merge, so index still points at it while the
                // loop skips it.
                colorModList.RemoveAt(index);
            }
        }

        /// <summary>
        /// Clear any colormods
        /// </summary>
        public void ResetColorChange()
        {
            if (!canApplyColorChange)
            {
                return;
            }

            if (tintRenderers == null)
            {
                return;
            }

            // After clearing, the renderers get their shared materials back and the copies are
            // reset, so the next push starts from original values.
            colorModList.Clear();
            ResetToOriginalMaterial();
            ResetTempColorMod();
        }

        /// <summary>
        /// Apply some color parameters (changeMain, changeAdditive, etc.)
        /// </summary>
        private void ApplyTempColorMod()
        {
            if (!canApplyColorChange)
            {
                return;
            }

            // Relies on ResetTempColorMod having already restored every property the temp mod
            // leaves unchanged, because this method writes only the flagged ones.
            for (int i = 0; i < tintRenderers.Length; i++)
            {
                if (tintRenderers[i] != null)
                {
                    // main
                    if (tempColorMod.changeMain)
                    {
                        // Material.color writes the _Color property, the same one cached as
                        // colorID.
                        tintMats[i].color = tempColorMod.main;
                    }

                    // additive
                    if (tempColorMod.changeAdditive)
                    {
                        tintMats[i].SetColor(additiveColorID, tempColorMod.additive);
                    }

                    // rim
                    if (tempColorMod.rim.changeRim)
                    {
                        tintMats[i].SetColor(rimColorID, tempColorMod.rim.rimColor);
                        tintMats[i].SetFloat(rimPowerID, tempColorMod.rim.rimPower);
                    }

                    // grayscale
                    if (tempColorMod.grayScale)
                    {
                        // Grayscale is only ever set to 1 here; the 0 is written by
                        // ResetTempColorMod.
                        tintMats[i].SetInt(grayScaleID, 1);
                    }

                    // Assigning the copy makes it the renderer's material until
                    // ResetToOriginalMaterial swaps the shared one back.
                    tintRenderers[i].material = tintMats[i];
                }
            }
        }

        /// <summary>
        /// Reset the parameter of the temp color
        /// </summary>
        private void ResetTempColorMod()
        {
            if (!canApplyColorChange)
            {
                return;
            }

            tempColorMod.changeMain = false;
            tempColorMod.changeAdditive = false;
            tempColorMod.rim.changeRim = false;

            // White main and black additive are the neutral values held while no mod changes them.
            tempColorMod.main = Color.white;
            tempColorMod.additive = Color.black;

            tempColorMod.grayScale = false;

            // after reset, apply defaul value to the tint rendererss
            for (int i = 0; i < tintMats.Length; i++)
            {
                // Each property is copied only when both materials have it, so shaders without rim
                // or grayscale properties are left alone.
                if (i < originalMats.Length && tintMats[i] != null && originalMats[i] != null)
                {
                    // main
                    if (tintMats[i].HasProperty(colorID) && originalMats[i].HasProperty(colorID))
                    {
                        tintMats[i].color = originalMats[i].color;
                    }

                    // additive
                    if (tintMats[i].HasProperty(additiveColorID) && originalMats[i].HasProperty(additiveColorID))
                    {
                        tintMats[i].SetColor(additiveColorID, originalMats[i].GetColor(additiveColorID));
                    }

                    // rim
                    if (tintMats[i].HasProperty(rimColorID) && originalMats[i].HasProperty(rimColorID))
                    {
                        tintMats[i].SetColor(rimColorID, originalMats[i].GetColor(rimColorID));
                    }

                    if (tintMats[i].HasProperty(rimPowerID) && originalMats[i].HasProperty(rimPowerID))
                    {
                        tintMats[i].SetFloat(rimPowerID, originalMats[i].GetFloat(rimPowerID));
                    }

                    // grayscale
                    if (tintMats[i].HasProperty(grayScaleID) && originalMats[i].HasProperty(grayScaleID))
                    {
                        tintMats[i].SetInt(grayScaleID, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Set the color and other values of the tint materials to the original values
        /// </summary>
        private void ResetToOriginalMaterial()
        {
            if (!canApplyColorChange)
            {
                return;
            }

            for (int i = 0; i < tintRenderers.Length; i++)
            {
                if (tintRenderers[i] != null)
                {
                    // Only the renderer assignment changes; the copies keep their edited values
                    // until ResetTempColorMod resets them.
                    tintRenderers[i].material = originalMats[i];
                }
            }
        }


        #endregion

        #region Effect Immune
        private bool CanAddEffectGenere(BattleEffectGenre genre)
        {
            // Any shared bit blocks the genre. For example, a genre of 0b0110 against an immunity
            // of 0b0010 leaves 0b0010 and returns false. ImmuneToAllEffects is not considered
            // here.
            BattleEffectGenre sharedImmunity = genre & immunedBattleEffect;
            return sharedImmunity == BattleEffectGenre.none;
        }

        public bool ImmuneToAllEffects { get; set; }

        /// <summary>
        /// Return true if this effectable is immune to the BattleEffectGenre
        /// </summary>
        /// <param name="genre"></param>
        /// <returns></returns>
        public bool IsImmuneToEffect(BattleEffectGenre genre)
        {
            bool include = (immunedBattleEffect & genre) > 0;
            // Blanket immunity is bypassed by a genre carrying the ignoreImmunity bit, but
            // explicit immunity in immunedBattleEffect is not.
            bool immuneAll = ImmuneToAllEffects && (genre & BattleEffectGenre.ignoreImmunity) == 0;

            return include || immuneAll;
        }

        /// <summary>
        /// Add a new effect immunity
        /// </summary>
        /// <param name="genre"></param>
        public void AddImmunedEffectGenere(BattleEffectGenre genre)
        {
            // Setting bits that are already present leaves the mask unchanged, so several adds of
            // one genre are undone by a single remove.
            immunedBattleEffect = immunedBattleEffect | genre;
        }
        /// <summary>
        /// Remove an effect immunity
        /// </summary>
        /// <param name="genre"></param>
        public void RemoveImmunedEffectGenere(BattleEffectGenre genre)
        {
            // Clears only the given bits; removing a bit the object lacks does nothing.
            immunedBattleEffect = immunedBattleEffect & ~genre;
        }
        #endregion

        /// <summary>
        /// Return true if list contains an effect name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool ContainsEffect(BattleEffectName name)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].EffectName == name)
                {
                    return true;
                }
            }

            return false;
        }

        public bool ContainsEffectOfElementType(ElementType element)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Element == element)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Return the index of an effect inside the effect list
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public int GetIndexOfEffect(BattleEffectName name)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].EffectName == name)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Return an effect inside the list by its name, return null if no effect found
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public BattleEffect GetEffect(BattleEffectName name)
        {
            // Names can repeat in the list when Add is called with ignoreExistingEffect, and in
            // that case the first one added is returned.
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].EffectName == name)
                {
                    return list[i];
                }
            }

            return null;
        }

        #region Add Remove Clear Update
        /// <summary>
        /// CanAddEffect also checks if there are any existing effect within the effect list, if that affect is stronger than the added effect, return false;
        /// </summary>
        /// <param name="effect"></param>
        /// <returns></returns>
        private bool CanAddEffect(BattleEffect effect)
        {
            // Unlike Add, which rejects inactive targets only for effects with
            // requireActivatedTarget, this rejects every effect while the object is inactive.
            if (!isActive)
            {
                return false;
            }

            //check genre
            if (!CanAddEffectGenere(effect.EffectGenre))
            {
                return false;
            }

            //check strength
            if (list.Count == 0)
            {
                return true;
            }

            // Rejects the new effect if any existing effect is strong against it; weak and neutral
            // relations let it through.
            for (int i = 0; i < list.Count; i++)
            {
                Relation relation = BattleEffectRelation.GetBattleEffectRelation(list[i].EffectGenre, effect.EffectGenre);
                if (relation == Relation.strong)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Add an effect to the list, ignoreExistingEffect will choose whether to look for other effects within the effect list or not
        /// </summary>
        /// <param name="effect"></param>
        /// <param name="ignoreExistingEffect"></param>
        public void Add(BattleEffect effect, bool ignoreExistingEffect = false)
        {
            // Every rejection path below calls Die on the effect, so a rejected effect is killed
            // rather than left unstarted; a null effect is simply ignored.
            if (effect == null)
            {
                return;
            }

            if (!isActive && effect.requireActivatedTarget)
            {
                effect.Die();
                return;
            }

            if (invulnerable != null && invulnerable.Invulnerable)
            {
                effect.Die();
                return;
            }

            if (immunedElementType.Count > 0 && immunedElementType.Contains(effect.Element))
            {
                effect.Die();
                return;
            }

            // Uses IsImmuneToEffect, so blanket immunity applies here unless the genre carries
            // ignoreImmunity.
            if (IsImmuneToEffect(effect.EffectGenre))
            {
                effect.Die();
                return;
            }

            bool canAdd = true;

            // set a default sender
            if (effect.Sender == null)
            {
                // Effects without a sender are attributed to the current player's current hero,
                // and the sender checks below see that value.
                effect.Sender = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;
            }

            //heroIgnore
            if (IgnoreToHeroEffect && effect.Sender is Hero)
            {
                canAdd = false;
            }
            // zombie ignore
            else if (IgnoreToZombieEffect && effect.Sender is Zombie)
            {
                canAdd = false;
            }
            // check immunity
            else if (!CanAddEffectGenere(effect.EffectGenre))
            {
                canAdd = false;
            }
            else if (!ignoreExistingEffect)
            {
                // if a name already exists within the effect lits...
                for (int i = 0; i < list.Count; i++)
                {
                    BattleEffect e = list[i];
                    // The relation is read with the existing effect's genre first and the new one
                    // second: strong means the existing effect wins, and weak means the new one
                    // replaces it.
                    Relation relation = BattleEffectRelation.GetBattleEffectRelation(e.EffectGenre, effect.EffectGenre);

                    // if an effect with the same name already exists
                    if (e.EffectName == effect.EffectName)
                    {
                        // A matching name always blocks the new effect. A stackable existing
                        // effect gains one stack, and a non-stackable one is left as it is.
                        if (e.IsStackable)
                        {
                            //update chill effect to upgrade to freeze if necessary
                            if (effect is BattleEffectChill && (effect as BattleEffectChill).canUpgradeToFreeze && e is BattleEffectChill)
                            {
                                (e as BattleEffectChill).canUpgradeToFreeze = true;
                            }

                            // The new effect contributes only its freeze-upgrade flag and one
                            // stack before it is killed; the flag is only ever raised here, never
                            // lowered.
                            e.AddStack(1);
                            effect.Die();
                        }

                        canAdd = false;
                        // Breaking on the first name match means effects later in the list are
                        // never compared with the new one.
                        break;
                    }

                    // if its a stronger effect already exists, discard the new effect
                    if (relation == Relation.strong)
                    {
                        // A stronger existing effect discards the new one even if a weaker effect
                        // earlier in the list was already killed to make room for it.
                        effect.Die();
                        canAdd = false;
                        break;
                    }

                    // else if its a weaker effect, launch the old effect, and add the new one
                    else if (relation == Relation.weak)
                    {
                        // Die takes the weaker effect out of the list, so the next one now sits at i.
                        e.Die();
                        // With list [A, B] and A weak at i = 0, Die leaves [B]. list[0] is now B,
                        // so i becomes -1 and the loop's i++ revisits 0 to check B. If Die left A
                        // in place, i is not stepped back.
                        if (i < list.Count && list[i] != e) i--;
                    }

                    // directly add the new effect if the relationship is neutral
                    else if (relation == Relation.none)
                    {

                    }

                }
            }

            // finally add the effect
            if (canAdd)
            {
                // The effect is listed before its duration is adjusted and before Start, so
                // handlers of OnBattleEffectAdded already see it in List.
                list.Add(effect);

                // modify duration
                if (effect.durationFade)
                {
                    // The faded duration never drops below 1 second: 10 s at a multiplier of 0.49
                    // gives 4.9 s, and 1.5 s at 0.3 gives 1 s.
                    effect.param.duration = Mathf.Max(1f, effect.param.duration * effectDurationMultiplier);
                }

                // modify element resistance for resistance
                if (characterRef != null)
                {
                    // Any exception while reading the character or its attribute is swallowed,
                    // leaving the duration as scaled so far and the effect still added.
                    try
                    {
                        Character character = characterRef.GetClassInstance();
                        if (ElementRelation.GetElementResistanceAttributeOfElement(effect.Element, out CharacterAttributeName attr))
                        {
                            float resistAmount = character.GetAttribute((int)attr).CurrentValue;
                            // Only a positive resistance changes the duration; zero or negative
                            // values leave it as is.
                            if (resistAmount > 0)
                            {
                                // set an floor limit to the multiplier
                                float multiplier = Mathf.Max(0.3f, DamageCalculator.DamageMultiplierElementResistance(resistAmount));

                                // This runs after the fade step, whose 1-second floor does not
                                // cover it, so a 1 s duration at the 0.3 floor becomes 0.3 s.
                                effect.param.duration *= multiplier;
                            }
                        }

                    }
                    catch
                    {

                    }
                }

                // advance quest (add)
                Singleton<QuestPool>.Instance.advanceBattleEffectQuest(1, effect.EffectName, BattleEffectQuest.countType.apply);

                // advance quest (current amount)
                Singleton<QuestPool>.Instance.advanceBattleEffectQuest(list.Count, effect.EffectName, BattleEffectQuest.countType.count);

                // One static event serves every EffectableObject. The count quest just before it
                // receives list.Count, which is the number of all effects on this object, not only
                // those with this name.
                OnBattleEffectAdded?.Invoke(this, effect);

                // Start runs last, with this object's GameObject as its target.
                effect.Start(gameObject);
            }
            else
            {
                // Every rejection from the checks above ends here, including the stacking and
                // stronger-effect cases.
                effect.Die();
            }
        }

        /// <summary>
        /// Remove an Effect from list by its initial reference, the effect is not killed, use KillAll if you want to kill effect
        /// </summary>
        /// <param name="effect"></param>
        public void Remove(BattleEffect effect)
        {
            // Only drops the reference, and does nothing if the effect is not listed.
            list.Remove(effect);
        }

        // Remove an Effect from list by its name, the effect is killed
        public void Remove(BattleEffectName effect)
        {
            // Kills the first effect with that name; this method does not touch the list itself.
            BattleEffect be = list.Find(eff => eff.EffectName == effect);
            if (be != null)
            {
                be.Die();
            }
        }

        /// <summary>
        /// Swaps two entries through the caller-supplied temp slot; the list parameter shadows the
        /// field of the same name.
        /// </summary>
        private void SwitchEffect(ref List<BattleEffect> list, int a, int b, ref BattleEffect _temp)
        {
            _temp = list[a];
            list[a] = list[b];
            list[b] = _temp;
        }

        private void Update()
        {
            // Ticks each activated effect once per frame in list order; inactive effects stay
            // listed but are not updated.
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].IsActivated)
                {
                    list[i].Update();
                }
            }
        }

        //Kill

        /// <summary>
        /// Kill all battle effects and clear the list
        /// </summary>
        public void KillAll()
        {
            // Walks backwards so that effects removing themselves on Die do not shift entries not
            // yet visited; Clear then drops whatever is still listed.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                list[i].Die();
            }

            list.Clear();
        }

        /// <summary>
        /// KillAll with a match predicate
        /// </summary>
        /// <param name="match"></param>
        public void KillAll(System.Predicate<BattleEffect> match)
        {
            // Uses the same backward walk as KillAll but has no final Clear, so matched effects
            // leave the list only through Die.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (match(list[i]))
                {
                    list[i].Die();
                }
            }
        }
        #endregion

        /// <summary>
        /// Only effects flagged dieOnTargetDeath are killed, and the rest keep running.
        /// </summary>
        public void OnDeath(int deadWay = 0, bool random = true)
        {
            //remove effects with die on target
            KillAll(be => be.dieOnTargetDeath);
        }

        public void OnDisappear()
        {

        }

        /// <summary>
        /// Forwards the hit, with its collider and position, to every listed effect in order.
        /// </summary>
        public void OnBallHit(Collider ball, Vector3 position)
        {
            for (int i = 0; i < list.Count; i++)
            {
                list[i].OnBallHit(ball, position);
            }
        }
    }
