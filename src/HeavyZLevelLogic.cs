/*
 * Places piles either on a grid or along an arc. The InitPileSpot overloads turn a formation into
 * ground positions. InitPile spawns a pile and a base at each position stored in pileSpots and
 * passes pileHeight and pileLevel to PileLogic. The phase handler reacts only to its own LevelID,
 * and on phase 1 it listens once for the boss camera focus.
 */
using UnityEngine;

public class HeavyZLevelLogic : MonoBehaviour, ILevelID {

    public GameObject pilePrefab;
    public GameObject pileBasePrefab;
    public FocusPropCinematic bossFocusCinematic;

    public float pileHeight = 4.5f;
    public int pileLevel = 4;

    public enum PileFormation { Grid, Semicircle }

    //For Grid Formation
    [Header("For Grid Formation")]
    public int rowNum = 5;
    public int colNum = 4;

    //For Semicircle Formation
    [Header("For Semicircle Formation")]
    public int pileNum = 15;
    public float radius = 6f;
    public int angle = 60;
    
    private System.Collections.Generic.List<Vector3> pileSpots;
    private System.Collections.Generic.List<GameObject> piles;

    public int LevelID { get; set; }

    void OnEnable() {
        LevelLogic.OnEnterPhase += HandleOnEnterPhase;
    }

    void OnDisable() {
        LevelLogic.OnEnterPhase -= HandleOnEnterPhase;
    }

    System.Collections.Generic.List<Vector3> InitPileSpot(PileFormation pf) {

        switch (pf) {
            // The grid uses fixed world coordinates, while the arc is centred 20 units along
            // negative z from the current stage.
            case PileFormation.Grid: return InitPileSpot(new Vector3(-6, 0, -6), new Vector3(-6, 0, -25), new Vector3(6, 0, -25), new Vector3(6, 0, -6), rowNum, colNum);
            case PileFormation.Semicircle: return InitPileSpot(new Vector3(0, 0, -20) + SingleInstance<BattleController>.Instance.CurrentStage.transform.position, radius, pileNum, angle);
            default: return null;
        }
    }

    System.Collections.Generic.List<Vector3> InitPileSpot(Vector3 leftfront, Vector3 leftrear, Vector3 rightrear, Vector3 rightfront, int row, int column) {

        // Each spot is the centre of one cell. With the defaults the intervals are 12/8 = 1.5 and
        // 19/10 = 1.9, which gives 20 spots at x -4.5, -1.5, 1.5, 4.5 and z -7.9, -11.7, -15.5,
        // -19.3, -23.1.
        float interval_X = (rightfront.x - leftfront.x) / (column * 2);
        float interval_Z = (leftfront.z - leftrear.z) / (row * 2);
        var pileSpots = new System.Collections.Generic.List<Vector3>();
        var startSpot = new Vector3(leftfront.x + interval_X, 0, leftfront.z - interval_Z);
        for (int r = 0; r < row; r++) {
            for (int c = 0; c < column; c++) {
                var spot = new Vector3(startSpot.x + 2 * c * interval_X, 0, startSpot.z - 2 * r * interval_Z);
                pileSpots.Add(spot);
            }
        }
        return pileSpots;
    }

    System.Collections.Generic.List<Vector3> InitPileSpot(Vector3 _center, float _radius, int _num, int _angle) {

        var _pileSpots = new System.Collections.Generic.List<Vector3>();
        // Both divisions are on ints. With the defaults, the start turn is (180 - 60) / 2 = 60
        // degrees and the step is 60 / 16 = 3 degrees.
        Vector3 direction = Quaternion.Euler(0, (180 - _angle) / 2, 0) * Vector3.left;
        var angle = _angle / (_num + 1);
        for (int i = 0; i < _num; i++) {
            direction = Quaternion.Euler(0, angle, 0) * direction;
            var pile = direction * (_radius * Random.Range(0.95f, 1.1f)) + _center;
            // The direction still turns for skipped positions, so 15 positions give 12 spots, with
            // gaps at indices 0, 7 and 14.
            if (i == 0 || i == _num - 1 || i == Mathf.FloorToInt(_num / 2)) continue;
            _pileSpots.Add(pile);
        }
        return _pileSpots;
    }

    System.Collections.Generic.List<GameObject> InitPile() {

        // No spots means a null result rather than an empty list.
        if (pileSpots.Count <= 0) {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH)) {
                Debug.LogError("Pile spots less than 0");
            }
            return null;
        }

        var piles = new System.Collections.Generic.List<GameObject>();

        for (int i = 0; i < pileSpots.Count; i++) {
            // The pile starts pileHeight below the spot, and its base sits on the spot.
            var pile = Instantiate(pilePrefab, pileSpots[i] + Vector3.down * pileHeight, Quaternion.identity);
            var pileBase = Instantiate(pileBasePrefab, pileSpots[i], Quaternion.identity);
            pile.GetComponent<PileLogic>().pileBase = pileBase;
            pile.GetComponent<PileLogic>().pileHeight = pileHeight;
            pile.GetComponent<PileLogic>().totalLevel = pileLevel;
            pile.transform.SetParent(transform);
            pileBase.transform.SetParent(transform);
            piles.Add(pile);
        }
        return piles;
    }

    private void OnBossCinematicFocusedAtStart() {
        // The listener removes itself, so each phase-1 entry handles one focus event.
        bossFocusCinematic.OnCameraFocused.RemoveListener(OnBossCinematicFocusedAtStart);
    }

    void HandleOnEnterPhase(LevelLogic levelLogic, int phase) {
        if (levelLogic.LevelID == LevelID) {
            if (phase == 1) {
                bossFocusCinematic.OnCameraFocused.AddListener(OnBossCinematicFocusedAtStart);
            }
        }
    }
}
