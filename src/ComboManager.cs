using System;
using UnityEngine;

/// <summary>
/// Counts the battle's combo. Hits add to it; a missed shot, or a retrieved ball while
/// resetComboOnBallRetrieved is set, stops it unless DoPreventComboStop holds it. The combo adds to
/// the ball's damage, and a stopped combo counts towards the combo quests.
/// </summary>
public class ComboManager : MonoBehaviour
{
    /// <summary>
    /// Raised after each add with the new combo.
    /// </summary>
    public static event Action<int> OnComboAdded;

    /// <summary>
    /// Raised when a combo stops, with the combo it had reached; the count is already 0.
    /// </summary>
    public static event Action<int> OnComboStop;

    public bool resetComboOnBallRetrieved = true;

    [SerializeField]
    private float goldRateMultiplier = 1f;
    /// <summary>
    /// Share of a ball's damage each combo adds: 30 combos at 0.01 add 30%.
    /// </summary>
    [SerializeField]
    private float extraAttackPerCombo = 0.01f;

    private int currentCombo;
    private int highestCombo;
    private CustomAttribute extraAttackMultiplier = new CustomAttribute(0f);

    public int CurrentCombo
    {
        get { return currentCombo; }
    }

    public int HighestCombo
    {
        get { return highestCombo; }
    }

    public bool DoPreventComboStop { get; set; }

    /// <summary>
    /// Share of a ball's damage added on top of it; it grows with the combo, and challenges
    /// multiply it.
    /// </summary>
    public CustomAttribute ExtraAttackMultiplier
    {
        get { return extraAttackMultiplier; }
    }

    public float GoldRateMultiplier
    {
        get { return goldRateMultiplier; }
    }

    private void OnEnable()
    {
        PinballGameLogic.OnBallRetrieved += PinballGameLogic_OnBallRetrieved;
    }

    private void OnDisable()
    {
        PinballGameLogic.OnBallRetrieved -= PinballGameLogic_OnBallRetrieved;
    }

    public void AddCombo(int amount = 1)
    {
        currentCombo += amount;
        highestCombo = Mathf.Max(highestCombo, currentCombo);
        extraAttackMultiplier.BaseValue = currentCombo * extraAttackPerCombo;
        if (OnComboAdded != null)
        {
            OnComboAdded(currentCombo);
        }
    }

    public void ResetCombo()
    {
        if (DoPreventComboStop || currentCombo == 0)
        {
            return;
        }
        int reached = currentCombo;
        currentCombo = 0;
        extraAttackMultiplier.BaseValue = 0f;
        Singleton<QuestPool>.Instance.advanceComboQuests(reached);
        if (OnComboStop != null)
        {
            OnComboStop(reached);
        }
    }

    private void PinballGameLogic_OnBallRetrieved(PinballGameLogic pinball)
    {
        if (resetComboOnBallRetrieved)
        {
            ResetCombo();
        }
    }
}
