/*
 * Ball-modifier talents add Start, Update and Die hooks; Clear calls Die with null.
 */
using UnityEngine;

public class TalentBallMod : Talent {
	public TalentBallMod() {}

    public virtual void Start(BallModifier ballMod) {}

    public virtual void Update(BallModifier ballMod) {}

    public virtual void Die(BallModifier ballMod) {}

    public override void Clear() {
        base.Clear();
        Die(null);
    }
}
