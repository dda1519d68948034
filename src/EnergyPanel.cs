/// <summary>
/// Drives the battle energy counter on a UIDynamicNumber. Awake zeroes the counter and hides the
/// max label, and nothing updates until the OnBattleBegan event sets isActivated. From then on,
/// Update sets the counter's target each frame to the player's energy, or to the current hero's HP
/// in blood magic mode, and shows maxText while energy is at its maximum. The OnPlayerAddEnergy
/// event only plays the icon shine and pop effects; the number itself is driven by Update.
/// </summary>
public class EnergyPanel : UnityEngine.MonoBehaviour
{
	public TMPro.TextMeshProUGUI maxText;

	public UnityEngine.ParticleSystem vfx;

	public UISpriteShine energyIconShine;

	public UISpritePop energyIconPop;

	public int speed = 1;

	public float minDeltaTime = 0.05f;

	private bool isActivated;

	private int currentValue;

	private float tempTime;

	private UIDynamicNumber dynamicNumber;

	private void OnEnable()
	{
		// Handlers are attached in OnEnable and removed in OnDisable, so a disabled panel does not
		// react to either event.
		Player.OnPlayerAddEnergy += HandleOnPlayerAddEnergy;
		BattleController.OnBattleBegan += HandleOnBattleBegan;
	}

	private void OnDisable()
	{
		Player.OnPlayerAddEnergy -= HandleOnPlayerAddEnergy;
		BattleController.OnBattleBegan -= HandleOnBattleBegan;
	}

	private void Awake()
	{
		dynamicNumber = GetComponent<UIDynamicNumber>();
		dynamicNumber.CurrentValue = 0;
		maxText.enabled = false;
	}

	private void Update()
	{
		// Update stays idle until HandleOnBattleBegan sets isActivated to true.
		if (!isActivated)
		{
			return;
		}
		Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
		int shownValue = player.CurrentEnergy;
		// Any exception thrown while reading the blood magic flag or the hero HP is caught and
		// logged, and shownValue keeps the energy value.
		try
		{
			if (SingleInstance<BattleController>.Instance.bloodMagic)
			{
				// In blood magic mode the counter shows hero HP instead of energy, at speed 100
				// with a speed multiplier of 1.
				dynamicNumber.speed = 100;
				dynamicNumber.maxSpeedMultiplier = 1;
				shownValue = player.CurrentHero.MyHealth.CurrentHP;
			}
		}
		catch
		{
			if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.MEDIUM))
			{
				UnityEngine.Debug.LogErrorFormat("Failed to set energy value in blood magic mode.");
			}
		}
		dynamicNumber.TargetValue = shownValue;
		// The max label compares energy, not shownValue, so in blood magic mode it still follows
		// energy.
		if (player.CurrentEnergy >= player.energyInventory.MaxEnergy)
		{
			maxText.enabled = true;
		}
		else
		{
			maxText.enabled = false;
		}
	}

	private void UpdateText(int energy)
	{
		try
		{
			if (SingleInstance<BattleController>.Instance.bloodMagic)
			{
				dynamicNumber.speed = 100;
				dynamicNumber.maxSpeedMultiplier = 1;
				// The value is scaled by bloodMagicEnergyToHpMul; for example, energy 3 with a
				// multiplier of 10 targets 30. Once the panel is active, Update sets TargetValue
				// again on every frame.
				energy *= SingleInstance<BattleController>.Instance.bloodMagicEnergyToHpMul;
			}
		}
		catch
		{
			if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.MEDIUM))
			{
				UnityEngine.Debug.LogErrorFormat("Failed to set energy value in blood magic mode.");
			}
		}
		dynamicNumber.TargetValue = energy;
	}

	private void HandleOnBattleBegan()
	{
		isActivated = true;
		UpdateText(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentEnergy);
	}

	protected virtual void HandleOnPlayerLoseEnergy(Player player, int energy)
	{
		UpdateText(player.CurrentEnergy);
	}

	protected virtual void HandleOnPlayerAddEnergy(Player player, int energy)
	{
		// Both effects are optional, and either one may be left unassigned.
		if (energyIconShine != null)
		{
			energyIconShine.Shine();
		}
		if (energyIconPop != null)
		{
			energyIconPop.Pop();
		}
	}

	public void PlayVfx()
	{
		// The object is activated before Play, and StopVfx deactivates it again.
		vfx.gameObject.SetActive(value: true);
		vfx.Play();
	}

	public void StopVfx()
	{
		vfx.gameObject.SetActive(value: false);
		vfx.Stop();
	}
}
