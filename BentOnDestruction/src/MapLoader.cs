/*
 * Reveals the map area of the run's element when the scene starts. Start copies the point counts
 * from GlobalPointSystem, activates all four cover objects, then deactivates only the one matching
 * elementType.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapLoader : MonoBehaviour
{

    public GameObject hideFire, hideAir, hideEarth, hideWater;
    public int pointTotal;
    public int pointFire;
    public int pointAir;
    public int pointEarth;
    public int pointWater;
    bool fireActive;
    bool airActive;
    bool earthActive;
    bool waterActive;
    public string elementType;

    Image mapBackground;

    // Start is called before the first frame update
    void Start()
    {

        //Load points
        pointTotal = GlobalPointSystem.Instance.pointTotal;
        pointFire = GlobalPointSystem.Instance.pointFire;
        pointAir = GlobalPointSystem.Instance.pointAir;
        pointEarth = GlobalPointSystem.Instance.pointEarth;
        pointWater = GlobalPointSystem.Instance.pointWater;

        //Load types
        elementType = GlobalPointSystem.Instance.elementType;

        //Hide all props
        hideFire.SetActive(true);
        // Covering all four first means only one area ends up revealed, whatever state the scene
        // was saved in.
        hideAir.SetActive(true);
        hideEarth.SetActive(true);
        hideWater.SetActive(true);

        // Names are compared in lowercase. Any other value, such as a capitalised or unset
        // elementType, falls to default and reveals fire.
        switch(elementType){
            case "fire":
                hideFire.SetActive(false);
                break;
            case "air":
                hideAir.SetActive(false);
                break;
            case "earth":
                hideEarth.SetActive(false);
                break;
            case "water":
                hideWater.SetActive(false);
                break;
            default:
                hideFire.SetActive(false);
                break;
        }

    }
}
