/*
 * Tracks a level's objectives and declares a win once every objective flagged as a target is gone.
 * Start gathers the Objective components under targetContainer, subscribes to each one's OnDestroy
 * event and counts the targets. OnTargetDestroy counts down and sets hasWon, and Update reacts to
 * it once, showing the end-of-level UI and awarding bonus points. GlobalPointSystem.Instance must
 * exist before Start runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GameObjectTargetCounter : MonoBehaviour
{
    [Header("Gameplay")]

    List<Objective> targets;
    public GameObject targetContainer;
    public int remainingTargets = 0;
    public bool hasWon = false;
    public GameObject replayButton;
    public GameObject mapReturnButton;
    private bool notifiedWin = false;
    private Scene current_scene;

    public float livesLeftover;
    private float multiplierLives;
    int i;

    public GameObject congratsText;
    public string elementType;

    public GameObject gameoverText;
    public bool hasLost;
    public static GameObjectTargetCounter Instance;

    void Start()
    {
        targets = new List<Objective>();
        notifiedWin = false;
        current_scene = SceneManager.GetActiveScene();
        elementType = GlobalPointSystem.Instance.elementType;

        // The first counter to start claims the static slot; later ones still run but can't be
        // reached through it.
        if(Instance == null){
                Instance = this;
            }

        foreach (var target in targetContainer.GetComponentsInChildren<Objective>())
        {
            targets.Add(target);
            target.OnDestroy += OnTargetDestroy;
            // Non-target objectives are subscribed too, but OnTargetDestroy ignores them.
            if (target.GetComponent<Objective>().isTarget)
            {
                remainingTargets++;
            }
        }
    }

    void Update()
    {
        // notifiedWin makes this block run once, although hasWon stays true on every later frame.
        if (hasWon && !notifiedWin)
        {
            notifiedWin = true;
            Debug.Log("Nice one!");
            replayButton.SetActive(true);
            mapReturnButton.SetActive(true);
            congratsText.SetActive(true);
            Debug.Log("leftover lives is " + livesLeftover.ToString());
            BonusPoints();
        }
    }

    void OnTargetDestroy(Objective target)
    {
        Debug.Log("meanie destroyed by gameobject");
        if (target.isTarget)
        {
            remainingTargets--;
            if (remainingTargets <= 0)
            {
                hasWon = true;
            }
        }
    }
     private void BonusPoints(){
        // Example: 1 life gives 5, 2 lives give 2 + 8 = 10, 3 give 30 and 0 gives 0. Each loop
        // below adds one point per whole unit of the multiplier, and pointTotal is left unchanged.
        if(livesLeftover == 1){
            multiplierLives = 5f;
        } else {
            multiplierLives = livesLeftover + Mathf.Pow(livesLeftover, 3);
        }

        if(current_scene.name == "Level_Fire1"){
            for(i=1; i<=multiplierLives; i++){
                GlobalPointSystem.Instance.pointFire += 1;
            }            
        }

        // Air is chosen by elementType, while the other elements are chosen by the active scene's
        // name.
        if(elementType == "air"){
            for(i=1; i<=multiplierLives; i++){
                GlobalPointSystem.Instance.pointAir += 1;
            }            
        }

        if(current_scene.name == "Level_Earth1"){
            for(i=1; i<=multiplierLives; i++){
                GlobalPointSystem.Instance.pointEarth += 1;
            }            
        }

        if(current_scene.name == "Level_Water1"){
            for(i=1; i<=multiplierLives; i++){
                GlobalPointSystem.Instance.pointWater += 1;
            }            
        }
    }
}
