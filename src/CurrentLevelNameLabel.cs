/*
 * Copies the current stage's name into the attached Text every frame once a flag is set, and
 * listens to the static stage-start event only while enabled.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class CurrentLevelNameLabel : MonoBehaviour {
    Text label;
    bool didShowLevelName = false;

    private void Awake()
    {
        label = this.GetComponent<Text>();
    }

    private void OnEnable()
    {
        BattleController.OnStageStart += HandleOnLevelStart;
    }

    void HandleOnLevelStart(int curLevel)
    {
    }

    private void OnDisable()
    {
        // Pairs with OnEnable so the static event stops calling a disabled or destroyed label.
        BattleController.OnStageStart -= HandleOnLevelStart;
    }

    // Update is called once per frame
    void Update () {
		if(didShowLevelName)
        {
            label.text = SingleInstance<BattleController>.Instance.CurrentStage.name;
        }
    }

}
