/*
 * Queues rewards and plays them one by one in a modal panel. The addList overloads turn items into
 * IconName entries holding an icon, a localized name, an amount and a random flag. showPanel
 * merges duplicates, shows the panel, pushes it on the panel stack and starts animateRewardList.
 * That loop starts an entry only while canShowNextReward is set: random entries arrive as a ball
 * that flies in, opens, releases the reward and leaves; other entries scale in and pop.
 * skipCurrentAnimation and hidePanel cut this short.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using ZombieRollerz;
using TMPro;

public class UI_RewardPanel : SingleInstance<UI_RewardPanel>
{
    /// <summary>
    /// Display data for one queued reward; compressRewardList merges entries whose m_Name and
    /// m_Icon both match.
    /// </summary>
    [System.Serializable]
    public class IconName
    {
        public Sprite m_Icon;
        public string m_Name;
        public int m_Amount;
        public bool m_isRandomItem;

        public IconName() { }
        /// <summary>
        /// Finds the item by ItemId in the pool. If none matches, it returns early, leaving the
        /// icon and name null, the amount 0 and the flag false. The name comes from the text entry
        /// keyed itemId+"_n", else from DisplayName.
        /// </summary>
        public IconName(string itemId, int amount, bool isRandomItem)
        {
            Item tempItem = Singleton<ItemPool>.Instance.items.Find(x => x.ItemId.Equals(itemId));
            if (tempItem == null)
                return;
            this.m_Icon = tempItem.GetIconSprite();
            if (!Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(itemId+"_n", out this.m_Name))
                this.m_Name = tempItem.DisplayName;
            this.m_Amount = amount;
            this.m_isRandomItem = isRandomItem;
        }

        /// <summary>
        /// One of an item, not random.
        /// </summary>
        public IconName(Sprite icon, string name) : this(icon, name, 1, false)
        {
        }

        /// <summary>
        /// name is first tried as a text-database key and is used as-is when no entry exists.
        /// </summary>
        public IconName(Sprite icon, string name, int amount, bool isRandomItem)
        {
            this.m_Icon = icon;
            if (!Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(name, out this.m_Name))
                this.m_Name = name;
            this.m_Amount = amount;
            this.m_isRandomItem = isRandomItem;
        }

        /// <summary>
        /// The name comes from the itemId+"_n" text entry or from DisplayName, and the amount comes
        /// from the reward.
        /// </summary>
        public IconName(Reward re, bool isRandomItem)
        {
            this.m_Icon = Singleton<ItemPool>.Instance.RewardToItem(re).GetIconSprite();
            Item item = Singleton<ItemPool>.Instance.RewardToItem(re);
            if (!Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(item.ItemId+"_n", out this.m_Name))
                this.m_Name = item.DisplayName;
            this.m_Amount = re.amount;
            this.m_isRandomItem = isRandomItem;
        } 

    }

    public GameObject rewardBallPrefab;
    public GameObject rewardPrefab;
    public Transform rewardBallPanel;
    public Transform rewardPanel;

    [Header("Animation")]
    public Vector3 localSpawnPosition;
    public Vector3 localOpenPosition;
    public Vector3 localExitPosition;
    public float flyTime;
    public float rewardFlyTime;
    public float appearanceTime;
    public float nextRewardBallDelay;

    [Header("Reward Animation")]
    public Vector3 localRewardSpawnPosition;
    public Vector3 localRewardDestination;
    public float spawnSize;
    public float destSize;
    public float popSize;
    public float popTime;
    public float floatTime;

    [Header("Other")]
    public TextMeshProUGUI extraText;
    public GameObject background;
    public GameObject foreground;

    [Header("Combined Loot")]
    public GameObject lootPanel;
    public GameObject lootPrefab;
    bool isShowingFinalCombinedLootPanel;

    /// <summary>
    /// Both are destroyed by resetPanel; each new reward object replaces and destroys the previous
    /// currentRewardGO, so only one reward shows at a time.
    /// </summary>
    GameObject currentBallGO;
    GameObject currentRewardGO;
    List<IconName> rewardList = new List<IconName>();
    /// <summary>
    /// Holds every animateFly coroutine started here, nested ones included, so that skipping and
    /// the final panel can stop them together.
    /// </summary>
    List<Coroutine> flyingRoutines = new List<Coroutine>();

    IconName currentReward;
    /// <summary>
    /// Index of the next entry to start. It is incremented right after an entry starts, so while an
    /// entry plays it sits one past currentReward.
    /// </summary>
    int currentIndex = 0;
    /// <summary>
    /// Gate for animateRewardList. It is cleared when an entry starts and set again by animateFly
    /// after the reward's pop, or by skipCurrentAnimation.
    /// </summary>
    bool canShowNextReward = true;
    bool allRewardsShown = false;
    bool isAnimating = false;

    /// <summary>
    /// Remaining wait after an entry starts; skipCurrentAnimation zeroes it to end the wait at
    /// once.
    /// </summary>
    float animationPauseTimer = 0;

    /// <summary>
    /// Leaves coroutines, visibility and the panel stack alone; hidePanel handles those and then
    /// calls this.
    /// </summary>
    public void resetPanel()
    {
        rewardList.Clear();
        if (currentBallGO != null)
            Destroy(currentBallGO);
        if (currentRewardGO != null)
            Destroy(currentRewardGO);
        currentIndex = 0;
        canShowNextReward = true;
        allRewardsShown = false;
        isAnimating = false;
        extraText.text = string.Empty;
    }

    public void setExtraText(string text)
    {
        extraText.text = text;
    }

    public void addList(IconName fakeItem)
    {
        rewardList.Add(fakeItem);
    }

    public void addList(Reward reward)
    {
        addList(reward, reward.amount);
    }

    public void addList(Reward reward, int overrideAmount)
    {
        // Rewards the pool can't resolve are skipped silently. The name is the itemId+"_n" entry,
        // else the entry keyed by DisplayName, else DisplayName itself. The IconName constructor
        // then tries the result as a key once more.
        Item itemToAdd = Singleton<ItemPool>.Instance.RewardToItem(reward);
        if (itemToAdd != null)
        {
            string itemName = string.Empty;
            if(!Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(itemToAdd.ItemId+"_n", out itemName))
                if(!Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(itemToAdd.DisplayName, out itemName))
                    itemName = itemToAdd.DisplayName;
            rewardList.Add(new IconName(itemToAdd.GetIconSprite(), itemName, overrideAmount, false));
        }
    }

    public void addList(Reward reward, bool random)
    {
        addList(reward, reward.amount, random);
    }

    /// <summary>
    /// Uses the same name lookup as above but keeps the random flag, which makes the entry play as
    /// a reward ball.
    /// </summary>
    public void addList(Reward reward, int overrideAmount, bool random)
    {
        Item itemToAdd = Singleton<ItemPool>.Instance.RewardToItem(reward);
        if (itemToAdd != null)
        {
            string itemName = string.Empty;
            if(!Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(itemToAdd.ItemId+"_n", out itemName))
                if(!Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(itemToAdd.DisplayName, out itemName))
                    itemName = itemToAdd.DisplayName;
            rewardList.Add(new IconName(itemToAdd.GetIconSprite(), itemName, overrideAmount, random));
        }
    }

    public void addList(List<Reward> rewards)
    {
        foreach (Reward re in rewards)
        {
            addList(re);
        }
    }

    public void compressRewardList()
    {
        List<IconName> tempList = new List<IconName>();
        foreach (IconName ic in rewardList)
        {
            // Matches on name and on icon reference. For example, [A×5, A×3, B×0, B×0] becomes
            // [A×8, B×1]: a later amount of 0 or less adds one, while the first entry keeps its
            // own amount. First-appearance order is kept, and the first IconName object is changed
            // in place.
            IconName ii = tempList.Find(x => x.m_Name == ic.m_Name && x.m_Icon == ic.m_Icon);
            if (ii != null)
            {
                if (ic.m_Amount > 0)
                    ii.m_Amount += ic.m_Amount;
                else
                    ii.m_Amount++;
            }
            else
            {
                tempList.Add(ic);
            }
        }

        rewardList = tempList;
    }

    public void beginAnimation()
    {
        StartCoroutine(animateRewardList());
    }

    public void skipAll()
    {
        StopAllCoroutines();
        hidePanel();
    }

    public void skipCurrentAnimation()
    {
        // Once every entry has been shown, the first call opens the combined loot list and the
        // next closes the panel. While the loop runs, each call jumps the current entry to its end
        // state.
        if (allRewardsShown)
        {
            if (isShowingFinalCombinedLootPanel)
            {
                isShowingFinalCombinedLootPanel = false;
                hidePanel();
            }
            else
                showFinalPanel();
        }
        else if (isAnimating)
        {
            // Stopping all flights and clearing both panels removes the ball and reward
            // mid-flight; the end state is rebuilt below.
            foreach (Coroutine c in flyingRoutines)
            {
                StopCoroutine(c);
            }
            flyingRoutines.Clear();

            foreach (Transform child in rewardBallPanel)
            {
                Destroy(child.gameObject);
            }
            foreach (Transform child in rewardPanel)
            {
                Destroy(child.gameObject);
            }
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_itemPop), false);
            if (currentReward.m_isRandomItem)
            {
                GameObject ball = Instantiate(
                                    rewardBallPrefab);
                ball.transform.SetParent(rewardBallPanel);
                ball.transform.localPosition = localOpenPosition;
                ball.transform.localScale = Vector3.one;
                ball.GetComponent<UI_RewardBall>().setImageAsBallType(UI_RewardBall.ballType.random);
                ball.GetComponent<UI_RewardBall>().setImageAsBallState(UI_RewardBall.ballState.open);
                // currentIndex already points past currentReward, so the open ball flies out only
                // if another entry follows. After the last entry it stays at the open position.
                if (currentIndex < rewardList.Count)
                {
                    flyingRoutines.Add(StartCoroutine(animateFly(ball, localOpenPosition, localExitPosition, false, false, currentReward, 1, 1, 0, flyTime)));
                }

                currentBallGO = ball;
                GameObject reward = Instantiate(rewardPrefab);
                reward.transform.SetParent(rewardPanel);
                reward.transform.localPosition = localRewardDestination;
                reward.transform.localScale = Vector3.one;
                if (reward.GetComponent<UI_LootTemplate>() != null)
                    reward.GetComponent<UI_LootTemplate>().setIconAndTooltipOnly(currentReward.m_Icon, currentReward.m_Name, currentReward.m_Amount);

                currentRewardGO = reward;
            }else
            {
                // Non-random simply appears
                GameObject reward = Instantiate(rewardPrefab);
                reward.transform.SetParent(rewardPanel);
                reward.transform.localPosition = localRewardDestination;
                reward.transform.localScale = Vector3.one;
                if (reward.GetComponent<UI_LootTemplate>() != null)
                    reward.GetComponent<UI_LootTemplate>().setIconAndTooltipOnly(currentReward.m_Icon, currentReward.m_Name, currentReward.m_Amount);

                currentBallGO = null;
                currentRewardGO = reward;
            }

            // Ending the pause and reopening the gate lets animateRewardList start the next entry
            // on its next frame.
            animationPauseTimer = 0;
            canShowNextReward = true;
        }
    }

    /// <summary>
    /// Each entry is followed by a wait of nextRewardBallDelay + popTime in unscaled time (for
    /// example 0.5 + 0.4 = 0.9 s). The loop then polls each frame until the gate reopens. An empty
    /// list sets allRewardsShown at once.
    /// </summary>
    public IEnumerator animateRewardList()
    {
        isAnimating = true;
        while (currentIndex < rewardList.Count)
        {
            if (canShowNextReward)
            {
                canShowNextReward = false;
                if (rewardList[currentIndex].m_isRandomItem)
                {
                    GameObject ball = Instantiate(
                                    rewardBallPrefab);
                    currentBallGO = ball;
                    ball.transform.SetParent(rewardBallPanel);
                    ball.transform.localScale = Vector3.one;
                    UI_RewardBall urb = ball.GetComponent<UI_RewardBall>();
                    if (urb != null)
                    {
                        urb.setImageAsBallType(UI_RewardBall.ballType.random);
                        urb.setImageAsBallState(UI_RewardBall.ballState.closed);
                    }

                    currentReward = rewardList[currentIndex];
                    // The ball flies from the spawn position to the open position with
                    // isRewardBall set, so animateFly then opens it and releases the reward.
                    flyingRoutines.Add(StartCoroutine(animateFly(ball, localSpawnPosition, localOpenPosition, true, false, rewardList[currentIndex], 1, 1, 0, flyTime)));
                }
                else
                {
                    if (currentRewardGO != null)
                    {
                        Destroy(currentRewardGO);
                    }
                    GameObject reward = Instantiate(rewardPrefab);
                    currentBallGO = null;
                    currentRewardGO = reward;
                    reward.transform.SetParent(rewardPanel);
                    reward.transform.localScale = Vector3.one;
                    if (reward.GetComponent<UI_LootTemplate>() != null)
                        reward.GetComponent<UI_LootTemplate>().setIconAndTooltipOnly(rewardList[currentIndex].m_Icon, rewardList[currentIndex].m_Name, rewardList[currentIndex].m_Amount);

                    currentReward = rewardList[currentIndex];
                    // Source and destination are the same, so the reward only grows from scale 0
                    // to 1 over appearanceTime, then pops and reopens the gate.
                    flyingRoutines.Add(StartCoroutine(animateFly(reward, localRewardDestination, localRewardDestination, false, true, rewardList[currentIndex], 0, 1, 1, appearanceTime)));
                }
                currentIndex++;
                animationPauseTimer = nextRewardBallDelay + popTime;
                while (animationPauseTimer > 0)
                {
                    animationPauseTimer -= Time.unscaledDeltaTime;
                    yield return null;
                }
            }
            yield return null;
            
        }
        allRewardsShown = true;
    }

    /// <summary>
    /// Moves and scales obj with Slerp over flyingTime of unscaled time, then snaps to the exact
    /// end values. Vector3.Slerp clamps t, so a last frame past flyingTime still lands on the
    /// destination. A flyingTime of 0 skips straight to the snap.
    /// </summary>
    public IEnumerator animateFly(GameObject obj, Vector3 sourcePosition, Vector3 destinationPosition, bool isRewardBall, bool isReward, IconName re, float sourceScale, float destScale, float extraDelay, float flyingTime)
    {
        float timer = 0;
        while (timer < flyingTime)
        {
            timer += Time.unscaledDeltaTime;
            obj.transform.localPosition = Vector3.Slerp(sourcePosition, destinationPosition, timer / flyingTime);
            obj.transform.localScale = Vector3.Slerp(Vector3.one*sourceScale, Vector3.one * destScale, timer / flyingTime);
            yield return null;
        }

        obj.transform.localScale = Vector3.one * destScale;
        obj.transform.localPosition = destinationPosition;

        if (isReward)
        {
            timer = 0;
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_itemPop), false);
            // The pop grows to popSize over half of popTime and shrinks back over the other half;
            // a popTime of 0.4 gives two 0.2 s phases.
            while (timer < popTime/2)
            {
                timer += Time.unscaledDeltaTime;
                obj.transform.localScale = Vector3.Slerp(Vector3.one * destScale, Vector3.one * popSize, timer / (popTime/2));
                yield return null;
            }

            timer = 0;
            while (timer < popTime/2)
            {
                timer += Time.unscaledDeltaTime;
                obj.transform.localScale = Vector3.Slerp(Vector3.one * popSize, Vector3.one * destScale, timer / (popTime/2));
                yield return null;
            }

            // extraDelay is measured in scaled time, unlike the flight and the pop.
            yield return new WaitForSeconds(extraDelay);

            // Only flights with isReward reopen the gate, so plain moves such as a ball leaving
            // never advance the list.
            canShowNextReward = true;
        }

        if (isRewardBall)
        {
            UI_RewardBall urb = obj.GetComponent<UI_RewardBall>();
            if (urb != null)
            {
                if (currentRewardGO != null)
                    Destroy(currentRewardGO);
                AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_rewardBallOpen), false);
                urb.animateOpen();
                // This wait equals the ball's totalDelay, so the reward appears just as the ball
                // shows open.
                yield return new WaitForSeconds(urb.openDelay + urb.shakeDuration);

                if (!re.Equals(Reward.None))
                {
                    // The reward flies from localRewardSpawnPosition to localRewardDestination
                    // with isReward set; for a random entry, its pop is what reopens the gate.
                    flyingRoutines.Add(StartCoroutine(animateFly(createReward(re,destinationPosition), localRewardSpawnPosition, localRewardDestination, false, true, re, spawnSize, destSize, 0, rewardFlyTime)));
                }

                yield return new WaitForSeconds(floatTime);
            }

            yield return new WaitForSeconds(nextRewardBallDelay/2);

            if (currentIndex <= rewardList.Count)
            {
                // After floatTime and half of nextRewardBallDelay, the opened ball flies to
                // localExitPosition without touching the gate.
                flyingRoutines.Add(StartCoroutine(animateFly(obj, localOpenPosition, localExitPosition, false, false, re, 1, 1, 0, flyTime)));
            }
        }
    }

    /// <summary>
    /// Replaces currentRewardGO with a new reward and starts a flight toward localRewardDestination
    /// over appearanceTime. That flight has isReward false, so it never reopens the gate.
    /// </summary>
    public GameObject createReward(IconName re, Vector3 spawnPosition)
    {
        if (currentRewardGO!=null)
            Destroy(currentRewardGO);
        GameObject reward = Instantiate(rewardPrefab, spawnPosition, Quaternion.identity);
        currentRewardGO = reward;
        if (reward.GetComponent<UI_LootTemplate>() != null)
            reward.GetComponent<UI_LootTemplate>().setIconAndTooltipOnly(re.m_Icon, re.m_Name, re.m_Amount);
        reward.transform.SetParent(rewardPanel);
        reward.transform.localScale = Vector3.one;
        flyingRoutines.Add(StartCoroutine(animateFly(reward, spawnPosition, localRewardDestination, false, false, re, spawnSize, destSize, 0, appearanceTime)));
        return reward;
    }

    /// <summary>
    /// Does nothing when the queue is empty. Compression runs before the loop, so merged amounts
    /// are what gets animated, and hidePanel removes the rewardPanel entry pushed here.
    /// </summary>
    public void showPanel()
    {
        if (SingleInstance<UI_CanvasOverlay>.Instance.bundlePromotionPanel.foreground.activeSelf)
            SingleInstance<UI_CanvasOverlay>.Instance.bundlePromotionPanel.hidePanel();
        if (rewardList.Count > 0)
        {
            compressRewardList();
            background.SetActive(true);
            foreground.SetActive(true);
            lootPanel.SetActive(false);
            SingleInstance<UI_PanelController>.Instance.addPanelToStack(new UI_Panel(UI_Panel.panelType.rewardPanel));
            beginAnimation();
        }
    }

    /// <summary>
    /// Unlike showPanel, this keeps duplicate entries and leaves lootPanel, the promotion panel and
    /// the panel stack as they are.
    /// </summary>
    public void showPanelWithoutCompress()
    {
        if (rewardList.Count > 0)
        {
            background.SetActive(true);
            foreground.SetActive(true);
            beginAnimation();
        }
    }

    public void showFinalPanel()
    {
        foreach (Coroutine c in flyingRoutines)
        {
            StopCoroutine(c);
        }
        flyingRoutines.Clear();
        foreach (Transform child in rewardBallPanel)
        {
            Destroy(child.gameObject);
        }
        foreach (Transform child in rewardPanel)
        {
            Destroy(child.gameObject);
        }

        isShowingFinalCombinedLootPanel = true;
        lootPanel.SetActive(true);
        Destroy(currentRewardGO);
        foreach (Transform child in lootPanel.transform)
        {
            Destroy(child.gameObject);
        }
        // With one entry or none, the combined list is skipped. When allRewardsShown is set,
        // skipCurrentAnimation finds the final-panel flag set and hides the panel.
        if (rewardList.Count <= 1)
        {
            skipCurrentAnimation();
            return;
        }
        foreach (IconName re in rewardList)
        {
            // Adds one loot row per entry in rewardList, after any merging done by showPanel.
            GameObject reward = Instantiate(lootPrefab, lootPanel.transform);
            reward.transform.localScale = Vector3.one;
            reward.GetComponent<UI_LootTemplate>().setIconAndTooltipOnly(re.m_Icon, re.m_Name, re.m_Amount);
        }
    }

    public void hidePanel()
    {
        background.SetActive(false);
        foreground.SetActive(false);
        SingleInstance<UI_PanelController>.Instance.removePanelFromStack(UI_Panel.panelType.rewardPanel);
        lootPanel.SetActive(false);
        // resetPanel empties the queue and destroys the current ball and reward, so the next use
        // starts from an empty list.
        resetPanel();
        StopAllCoroutines();
    }
}
