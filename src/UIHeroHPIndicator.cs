/*
 * Fades an image in as the current hero's health falls to a fraction of its maximum, and hides it
 * once health climbs back. The health source is taken from the current player's hero when a battle
 * begins and is replaced each time the hero sequence switches. Update polls that source every
 * frame. Below the threshold, the image's alpha is interpolated from maxAlpha at zero health
 * toward minAlpha at full health.
 */
#pragma warning disable CS0649
using UnityEngine;
using UnityEngine.UI;

public class UIHeroHPIndicator : MonoBehaviour
{
    public float minAlpha;
    public float maxAlpha = 0.5f;
    private IHealth currentHealth;
    private Image image;
    public float lowHealthWarningThreshold = 0.2f;
    private bool inLowHealth;
    private float defaultLowHealthWarningThreshold;
    private Color tempColor;

    private void OnEnable()
    {
        BattleController.OnBattleBegan += Handle_GameController_OnBattleBegan;
        HeroSequence.OnSwitchedHero += Handle_HeroSequence_OnSwitchHero;
    }

    private void OnDisable()
    {
        BattleController.OnBattleBegan -= Handle_GameController_OnBattleBegan;
        HeroSequence.OnSwitchedHero -= Handle_HeroSequence_OnSwitchHero;
    }

    private void Awake()
    {
        image = GetComponent<Image>();
        image.enabled = false;
        // The inspector value is kept so that SetHealthSource can restore it after a null hero.
        defaultLowHealthWarningThreshold = lowHealthWarningThreshold;
    }

	private void Update()
	{
        if (currentHealth != null)
        {
            // With the default 0.2 and a MaxHP of 500, the effect shows at 100 HP or less.
            if (currentHealth.CurrentHP <= lowHealthWarningThreshold * currentHealth.MaxHP)
            {
                inLowHealth = true;
                ShowLowHealthEffect((float)currentHealth.CurrentHP / (float)currentHealth.MaxHP);
            }
            else
            {
                // inLowHealth makes the hide run once, on the transition out of low health, rather
                // than every frame.
                if (inLowHealth)
                {
                    inLowHealth = false;
                    HideLowHealthEffect();
                    return;
                }
            }
        }
	}

    public void ShowLowHealthEffect(float ratio)
    {
        if (image != null)
        {
            if (!image.enabled)
            {
                image.enabled = true;
            }

            tempColor = image.color;
            // The alpha is a Lerp from maxAlpha to minAlpha by the HP ratio. With 0.5 and 0, a
            // ratio of 0.1 gives an alpha of 0.45, so lower health makes the image more opaque.
            tempColor.a = Mathf.Lerp(maxAlpha, minAlpha, ratio);
            image.color = tempColor;
        }
    }

    private void SetHealthSource(Hero hero)
    {
        if (hero == null)
        {   
            currentHealth = null;
            // With no hero, the threshold is raised to 99999 (any health would count as low); the
            // next hero's source puts the default back.
            lowHealthWarningThreshold = 99999f;
            return;
        }
        lowHealthWarningThreshold = defaultLowHealthWarningThreshold;
        currentHealth = hero.MyGameObject.GetComponent<IHealth>();
    }

    private void Handle_GameController_OnBattleBegan()
    {
        SetHealthSource(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
    }

    private void HideLowHealthEffect()
    {
        if (image != null && image.enabled)
        {
            image.enabled = false;
            tempColor = image.color;
            // Alpha is set back to 1 while the image is disabled; the next ShowLowHealthEffect
            // overwrites it.
            tempColor.a = 1f;
            image.color = tempColor;
        }
    }
    private void Handle_HeroSequence_OnSwitchHero(Hero hero)
    {
        SetHealthSource(hero);
    }

}
