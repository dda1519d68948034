using UnityEngine;
using UnityEngine.EventSystems;

public class ZombieAnimCallback : MonoBehaviour {
	/// <summary>
	/// Holds the hit degree from before a charge, so OnChargeAnimOver can restore it.
	/// </summary>
	HitDegree initHitDegree = HitDegree.mid;
	protected BasicCharacterRangeAttack rangedAttack;
	private IFaintable faintable;

	/// <summary>
	/// These callbacks sit on a child of the character object; the parent is required here and on
	/// every event.
	/// </summary>
	protected virtual void Awake() {
		faintable = transform.parent.GetComponent<IFaintable>();
		rangedAttack = transform.parent.GetComponent<BasicCharacterRangeAttack>();
	}

	protected virtual void OnEnable() {
	}

	public virtual void OnAttackAnimHit() {
		ExecuteEvents.Execute<AbstracterCharacterAttackable>(transform.parent.gameObject, null, (x, y) => { x.OnAttackAnimHit(); });
	}

	public virtual void OnSpellAnimHit(int spellAnimId = 0) {
		ExecuteEvents.Execute<ISpellCaster>(transform.parent.gameObject, null, (x, y) => { x.ExecuteSkill(); });
	}

	public virtual void OnSpellAnimFinish() {
		ExecuteEvents.Execute<ISpellCaster>(transform.parent.gameObject, null, (x, y) => { x.FinishCastSpell(); });
	}

	public virtual void OnChargeAnimStart() {
		// A fainted zombie does not start charge immunity, so its heavy hit degree is not set mid
		// faint.
		if (faintable == null || ! faintable.InFaint) {
			ExecuteEvents.Execute<IFlipperHittable>(transform.parent.gameObject, null, (x, y) => { x.ToggleIgnoreFlipperHit(true); });
			if (faintable != null) {
				// Saves the current degree before forcing heavy, so OnChargeAnimOver puts back the
				// real value.
				initHitDegree = faintable.MyHitDegree;
				faintable.MyHitDegree = HitDegree.heavy;
			}
		}
	}

	public virtual void OnChargeAnimOver() {
		// Restores without checking faint, so a charge that started immunity always ends it.
		ExecuteEvents.Execute<IFlipperHittable>(transform.parent.gameObject, null, (x, y) => { x.ToggleIgnoreFlipperHit(false); });
		if (faintable != null) {
			faintable.MyHitDegree = initHitDegree;
		}
	}

	/// <summary>
	/// Tombs zombies will call this when animation to pop out from grave is finished.
	/// </summary>
	public virtual void OnAnimDiggedOut() {}

	/// <summary>
	/// When zombie has died, notify this that zomebie has finished fall down animation.
	/// Use this to remove corpse.
	/// </summary>
	public virtual void OnFallDownFinished() {
	}

	/// <summary>
	/// When the zombie has died, the animation when zombie was ground off by rock.
	/// </summary>
	public virtual void OnAimDeathFinished() {
		ExecuteEvents.Execute<IDeath>(transform.parent.gameObject, null, (x, y) => { x.OnDisappear(); });
	}

	public virtual void OnRangedAttackPrepareAnimStart() {
		if (rangedAttack != null) {
			rangedAttack.OnRangedAttackPrepareAnimStart();
		}
	}

	public virtual void OnRangedAttackChargeAnimStart() {
		if (rangedAttack != null) {
			rangedAttack.OnRangedAttackChargeAnimStart();
		}
	}

	public void OnCelebrateAnimFinished() {
	}
}
