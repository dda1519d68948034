/*
 * Keeps a list of BattleEffect instances for each BattleEffectName and hands out one that is not
 * yet activated, creating and appending a new instance when every pooled one is in use.
 * AddPooledList fills a list ahead of time with deactivated effects. Get activates an effect and
 * tags it with its sender, and the param overload and Spawn both go through Get. KillAll calls Die
 * on every pooled effect, and Clear also drops the lists. Awake creates the dictionary, so it must
 * run before any other call.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleEffectPool : Singleton<BattleEffectPool>
{
    private Dictionary<BattleEffectName, List<BattleEffect>> dictionary;

    protected BattleEffectPool()
    {
    }

    private void Awake()
    {
        this.dictionary = new Dictionary<BattleEffectName, List<BattleEffect>>();
    }

    public void AddPooledList(BattleEffectName name, int _amount = 30)
    {
        List<BattleEffect> m_PooledList = null;

        if (this.dictionary.ContainsKey(name))
        {
            // A list that already holds at least _amount effects is left alone; otherwise a full
            // _amount more are appended, so 10 existing with _amount 30 ends at 40.
            if (this.dictionary[name].Count >= _amount)
            {
                return;
            }
            m_PooledList = this.dictionary[name];
        }
        else
        {
            m_PooledList = new List<BattleEffect>(_amount);
            this.dictionary.Add(name, m_PooledList);
        }

        for (int i = 0; i < _amount; i++)
        {
            BattleEffect item = BattleEffect.GetEffect(name);
            // Null results from GetEffect are skipped, so the list can end up shorter than
            // _amount.
            if (item != null)
            {
                item.SetActive(false);
                m_PooledList.Add(item);
            }
        }
    }

    public void Add(BattleEffect instance)
    {
        // Returning an effect does not touch the lists; it only calls Die, and Get later finds the
        // effect again by its IsActivated state.
        instance.Die();
    }

    public BattleEffect Get(BattleEffectName name, Character sender = null)
    {
        List<BattleEffect> pooledEffects = null;
        this.dictionary.TryGetValue(name, out pooledEffects);
        if (pooledEffects != null)
        {
            for (int i = 0; i < pooledEffects.Count; i++)
            {
                BattleEffect battleEffect = pooledEffects[i];
                // The scan runs in list order and takes the first effect that is not activated.
                if (!battleEffect.IsActivated)
                {
                    battleEffect.SetActive(true);
                    battleEffect.Sender = sender;
                    return battleEffect;
                }
            }

            // Every pooled effect is active, so the list grows by one freshly created effect.
            BattleEffect addedEffect = BattleEffect.GetEffect(name);
            addedEffect.Sender = sender;
            pooledEffects.Add(addedEffect);
            return addedEffect;
        }
        BattleEffect firstEffect = BattleEffect.GetEffect(name);
        pooledEffects = new List<BattleEffect>();
        firstEffect.Sender = sender;
        pooledEffects.Add(firstEffect);
        // The new list is registered under the created effect's own EffectName.
        this.dictionary.Add(firstEffect.EffectName, pooledEffects);
        return firstEffect;
    }

    public BattleEffect Get(BattleEffectName name, BattleEffect.BasicParam param, Character sender = null)
    {
        BattleEffect battleEffect = this.Get(name, sender);
        if (battleEffect != null)
        {
            battleEffect.param = param;
        }
        return battleEffect;
    }

    public BattleEffect Spawn(BattleEffectName name)
    {
        BattleEffect battleEffect = this.Get(name, null);
        if (battleEffect != null)
        {
            return battleEffect;
        }
        return null;
    }

    public BattleEffect Spawn(string name, Vector3 position, Quaternion rotation, Transform parent)
    {
        return null;
    }

    public void KillAll()
    {
        Dictionary<BattleEffectName, List<BattleEffect>>.Enumerator enumerator = this.dictionary.GetEnumerator();
        while (enumerator.MoveNext())
        {
            KeyValuePair<BattleEffectName, List<BattleEffect>> entry = enumerator.Current;
            for (int i = 0; i < entry.Value.Count; i++)
            {
                // Exceptions from Die are swallowed so that one failing effect does not stop the
                // rest from being killed.
                try
                {
                    entry.Value[i].Die();
                }
                catch
                {
                }
            }
            if (entry.Value.Count > 0)
            {
                // ClearReference is called once per list, on its first element only.
                entry.Value[0].ClearReference();
            }
        }
    }

    public void Clear()
    {
        // Effects are killed before the lists are dropped, while the pool can still reach them.
        this.KillAll();
        this.dictionary.Clear();
    }
}
