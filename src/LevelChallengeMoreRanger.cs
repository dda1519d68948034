/*
 * Sets the global kw_moreRanger keyword in the KeywordPool singleton to true while the challenge
 * is tracked and back to false in StopTracking. The challenge itself does nothing else.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "New LevelChallengeMoreRanger", menuName = "Zombieville/LevelChallenge/LevelChallengeMoreRanger")]
public class LevelChallengeMoreRanger : LevelChallengeMod {
    public const string keyword_moreRanger = "kw_moreRanger";

    public LevelChallengeMoreRanger()
        : base() {
        type = LevelChallenge.Type.moreRanger;
    }

    public override void StartTracking() {
        base.StartTracking();
        Singleton<KeywordPool>.Instance.SetKeyword(keyword_moreRanger, true);
    }

    public override void StopTracking() {
        base.StopTracking();
        Singleton<KeywordPool>.Instance.SetKeyword(keyword_moreRanger, false);
    }
}
