/*
 * Sets the global kw_moreBoy keyword in the KeywordPool singleton to true while the challenge is
 * tracked and back to false in StopTracking. The challenge itself does nothing else.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "New LevelChallengeMoreBoy", menuName = "Zombieville/LevelChallenge/LevelChallengeMoreBoy")]
public class LevelChallengeMoreBoy : LevelChallengeMod {
    public const string keyword_moreBoy = "kw_moreBoy";

    public LevelChallengeMoreBoy()
        : base() {
        type = LevelChallenge.Type.moreBoy;
    }

    public override void StartTracking() {
        base.StartTracking();
        Singleton<KeywordPool>.Instance.SetKeyword(keyword_moreBoy, true);
    }

    public override void StopTracking() {
        base.StopTracking();
        Singleton<KeywordPool>.Instance.SetKeyword(keyword_moreBoy, false);
    }
}
