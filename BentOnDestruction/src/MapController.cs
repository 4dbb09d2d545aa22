/*
 * Builds the world map from the shared progress in GlobalPointSystem. Start copies points, tokens
 * and the personality type into local fields, then turns buttons on by element and by point
 * thresholds. It may also grant bonus points, which SavePoints writes back. Once all four elements
 * reach 80, it either picks the minor element and loads a combined scene or shows the final
 * result. Each CalculateMajor method chooses the minor element from the other three token counts
 * and sets personalityType.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class MapController : MonoBehaviour
{

    /// <summary>
    /// Index 0 is the element's entry button, shown when elementType matches. Indices 1 to 7 unlock
    /// at 10, 20 and so on up to 70 points, and buttons 4 and 7 are hidden again once their
    /// question is answered.
    /// </summary>
    public Button[] Fire = new Button[21];
    public Button[] Air = new Button[21];
    public Button[] Earth = new Button[21];
    public Button[] Water = new Button[21];
    public GameObject winButton;
    public GameObject typeAssignmentButton;
    /// <summary>
    /// One marker per quiz flag: Answered[k] replaces a question button when q(k+1)trigger is set.
    /// </summary>
    public Button[] Answered = new Button[8];

    [SerializeField] private TextMeshProUGUI personalityText;


    private void CreateFire() {
    }

    /// <summary>
    /// Local working copies of GlobalPointSystem's values; edits stay local until SavePoints runs.
    /// </summary>
    public int pointTotal;

    public int pointFire;
    public int pointAir;
    public int pointEarth;
    public int pointWater;

    public int tokenFire;
    public int tokenAir;
    public int tokenEarth;
    public int tokenWater;

    public string personalityType;

    /// <summary>
    /// Each cover is deactivated when its element is reached, and one Start can clear several of
    /// them.
    /// </summary>
    public GameObject hideFire, hideAir, hideEarth, hideWater;

    // Start is called before the first frame update
    void Start()
    {
        // GlobalPointSystem.Instance must already exist here, because every value below is read
        // from it.
        pointTotal = GlobalPointSystem.Instance.pointTotal;

        pointFire = GlobalPointSystem.Instance.pointFire;
        pointAir = GlobalPointSystem.Instance.pointAir;
        pointEarth = GlobalPointSystem.Instance.pointEarth;
        pointWater = GlobalPointSystem.Instance.pointWater;

        tokenFire = GlobalPointSystem.Instance.tokenFire;
        tokenAir = GlobalPointSystem.Instance.tokenAir;
        tokenEarth = GlobalPointSystem.Instance.tokenEarth;
        tokenWater = GlobalPointSystem.Instance.tokenWater;

        personalityType = GlobalPointSystem.Instance.personalityType;

        if(GlobalPointSystem.Instance.elementType == "fire"){
            Fire[0].gameObject.SetActive(true);
            hideFire.SetActive(false);
        }

        if(GlobalPointSystem.Instance.elementType == "air"){
            Air[0].gameObject.SetActive(true);
            hideAir.SetActive(false);
        }

        if(GlobalPointSystem.Instance.elementType == "earth"){
            Earth[0].gameObject.SetActive(true);
            hideEarth.SetActive(false);
        }

        if(GlobalPointSystem.Instance.elementType == "water"){
            Water[0].gameObject.SetActive(true);
            hideWater.SetActive(false);
        }

        //fail safe
        if(pointAir >= 80){
            winButton.SetActive(true);
        }

        // Endgame: all four elements at 80 or more. If no minor element is set yet, the major
        // element's Calculate method picks one and loads a combined scene; if one is already set,
        // the final screen is shown instead.
        if(pointFire >= 80 && pointAir >= 80 && pointEarth >= 80 && pointWater >= 80){
            if(GlobalPointSystem.Instance.minorElement == ""){
                if(GlobalPointSystem.Instance.majorElement == "Fire"){
                    CalculateMajorFire();
                }

                if(GlobalPointSystem.Instance.majorElement == "Air"){
                    CalculateMajorAir();                    
                }

                if(GlobalPointSystem.Instance.majorElement == "Earth"){
                    CalculateMajorEarth();
                }

                if(GlobalPointSystem.Instance.majorElement == "Water"){
                    CalculateMajorWater();
                }
                // Must follow the Calculate call, because that call sets the personalityType being
                // saved.
                SavePoints();
            } else{
                winButton.SetActive(true);
                hideAir.SetActive(false);
            hideWater.SetActive(false);
            hideEarth.SetActive(false);
            hideFire.SetActive(false);
            typeAssignmentButton.SetActive(true);
            // Uses personalityType as it was loaded from the shared store at the top of Start.
            PersonalityText();
            }            
        }
        
        // Example: pointFire 35 activates Fire[1] to Fire[3], and at 80 or more all of Fire[1] to
        // Fire[7] are on.
        for(int i = 1;i<8;i++){
            if(pointFire >= 10*i){
            Fire[i].gameObject.SetActive(true);
        }
        }
        

        // Reaching 80 in fire opens earth. This grant runs before the earth loop below, so the new
        // earth points already count there.
        if(pointFire >= 80){
            Earth[1].gameObject.SetActive(true);
            hideEarth.SetActive(false);
            hideFire.SetActive(false);

            // Adds 10 rather than topping up: pointEarth 4 becomes 14 and pointTotal rises by 10.
            // At 10 or more nothing is added, so later visits grant nothing more.
            if(pointEarth < 10){
                for(int i = 1;i<=10;i++){
                    pointEarth += 1;
                    pointTotal += 1;
                }
            }
            SavePoints();
        }

        for(int i = 1;i<8;i++){
            if(pointAir >= 10*i){
            Air[i].gameObject.SetActive(true);
        }
        }

        // Unlike the other elements, air at 80 opens no further element; the win button for that
        // case was already shown above.
        if(pointAir >= 80){
            hideAir.SetActive(false);

        }
        

        for(int i = 1;i<8;i++){
            if(pointEarth >= 10*i){
            Earth[i].gameObject.SetActive(true);
        }
        }

        // Earth at 80 opens water, following the same pattern as fire opening earth.
        if(pointEarth >= 80){
            Water[1].gameObject.SetActive(true);
            hideWater.SetActive(false);
            hideEarth.SetActive(false);

            if(pointWater < 10){
                for(int i = 1;i<=10;i++){
                    pointWater += 1;
                    pointTotal += 1;
                }
            }
            SavePoints();
        }

        for(int i = 1;i<8;i++){
            if(pointWater >= 10*i){
            Water[i].gameObject.SetActive(true);
        }
        }

        // Water at 80 opens air. Air[1] is switched on directly here because the air unlock loop
        // has already run before this grant.
        if(pointWater >= 80){
            Air[1].gameObject.SetActive(true);
            hideAir.SetActive(false);
            hideWater.SetActive(false);

            if(pointAir < 10){
                for(int i = 1;i<=10;i++){
                    pointAir += 1;
                    pointTotal += 1;
                }
            }
            SavePoints();
        }

        //answered buttons

        if(GlobalPointSystem.Instance.q1trigger){
            // Each flag hides its question button (button 4 or 7 of an element) and shows the
            // matching Answered marker. This runs after the unlock loops, so it overrides them.
            Fire[4].gameObject.SetActive(false);
            Answered[0].gameObject.SetActive(true);
        }

        if(GlobalPointSystem.Instance.q2trigger){
            Fire[7].gameObject.SetActive(false);
            Answered[1].gameObject.SetActive(true);
        }

        if(GlobalPointSystem.Instance.q3trigger){
            Earth[4].gameObject.SetActive(false);
            Answered[2].gameObject.SetActive(true);
        }

        if(GlobalPointSystem.Instance.q4trigger){
            Earth[7].gameObject.SetActive(false);
            Answered[3].gameObject.SetActive(true);
        }

        if(GlobalPointSystem.Instance.q5trigger){
            Water[4].gameObject.SetActive(false);
            Answered[4].gameObject.SetActive(true);
        }

        if(GlobalPointSystem.Instance.q6trigger){
            Water[7].gameObject.SetActive(false);
            Answered[5].gameObject.SetActive(true);
        }

        if(GlobalPointSystem.Instance.q7trigger){
            Air[4].gameObject.SetActive(false);
            Answered[6].gameObject.SetActive(true);
        }

        if(GlobalPointSystem.Instance.q8trigger){
            Air[7].gameObject.SetActive(false);
            Answered[7].gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// The major element's own tokens are ignored: the minor element is whichever of the other
    /// three has the most. On a tie more than one branch runs, and the last one's minor element,
    /// scene and type win, so if all three are equal Water is chosen here.
    /// </summary>
    public void CalculateMajorFire(){
        
        if(tokenAir == Mathf.Max(tokenAir,tokenEarth,tokenWater)){
            GlobalPointSystem.Instance.minorElement = "Air";
            SceneManager.LoadScene("Fire_air", LoadSceneMode.Single);
            // LoadScene completes in a later frame, so this assignment and the SavePoints call in
            // Start still run.
            personalityType = "Motivator";
        }

        if(tokenEarth == Mathf.Max(tokenAir,tokenEarth,tokenWater)){
            GlobalPointSystem.Instance.minorElement = "Earth";
            SceneManager.LoadScene("Fire_earth", LoadSceneMode.Single);
            personalityType = "Executive";
        }

        if(tokenWater == Mathf.Max(tokenAir,tokenEarth,tokenWater)){
            GlobalPointSystem.Instance.minorElement = "Water";
            SceneManager.LoadScene("Fire_water", LoadSceneMode.Single);
            personalityType = "Entrepreneur";
        }
    }

    public void CalculateMajorAir(){
        
        if(tokenFire == Mathf.Max(tokenFire,tokenEarth,tokenWater)){
            GlobalPointSystem.Instance.minorElement = "Fire";
            SceneManager.LoadScene("Air_fire", LoadSceneMode.Single);
            personalityType = "Sponsor";
        }

        if(tokenEarth == Mathf.Max(tokenFire,tokenEarth,tokenWater)){
            GlobalPointSystem.Instance.minorElement = "Earth";
            SceneManager.LoadScene("Air_earth", LoadSceneMode.Single);
            personalityType = "Defender";
        }

        if(tokenWater == Mathf.Max(tokenFire,tokenEarth,tokenWater)){
            GlobalPointSystem.Instance.minorElement = "Water";
            SceneManager.LoadScene("Air_water", LoadSceneMode.Single);
            personalityType = "Expert";
        }
    }
    /// <summary>
    /// Same rule over the fire, air and water tokens; if all three are equal, Water is chosen.
    /// </summary>
    public void CalculateMajorEarth(){
        
        if(tokenFire == Mathf.Max(tokenFire,tokenAir,tokenWater)){
            GlobalPointSystem.Instance.minorElement = "Fire";
            SceneManager.LoadScene("Earth_fire", LoadSceneMode.Single);
            personalityType = "Debator";
        }

        if(tokenAir == Mathf.Max(tokenFire,tokenAir,tokenWater)){
            GlobalPointSystem.Instance.minorElement = "Air";
            SceneManager.LoadScene("Earth_Air", LoadSceneMode.Single);
            personalityType = "Coach";
        }

        if(tokenWater == Mathf.Max(tokenFire,tokenAir,tokenWater)){
            GlobalPointSystem.Instance.minorElement = "Water";
            SceneManager.LoadScene("Earth_water", LoadSceneMode.Single);
            personalityType = "Architect";
        }
    }

    /// <summary>
    /// If all three are equal, Earth is chosen.
    /// </summary>
    public void CalculateMajorWater(){
        
        if(tokenFire == Mathf.Max(tokenFire,tokenAir,tokenEarth)){
            GlobalPointSystem.Instance.minorElement = "Fire";
            SceneManager.LoadScene("Water_fire", LoadSceneMode.Single);
            personalityType = "Innovator";
        }

        if(tokenAir == Mathf.Max(tokenFire,tokenAir,tokenEarth)){
            GlobalPointSystem.Instance.minorElement = "Air";
            SceneManager.LoadScene("Water_air", LoadSceneMode.Single);
            personalityType = "Strategist";
        }

        if(tokenEarth == Mathf.Max(tokenFire,tokenAir,tokenEarth)){
            GlobalPointSystem.Instance.minorElement = "Earth";
            SceneManager.LoadScene("Water_earth", LoadSceneMode.Single);
            personalityType = "Researcher";
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Writes every local point, token and personalityType field back; call it after any local
    /// change that must outlive the scene.
    /// </summary>
    public void SavePoints(){
        GlobalPointSystem.Instance.pointTotal = pointTotal;
        GlobalPointSystem.Instance.pointFire = pointFire;
        GlobalPointSystem.Instance.pointAir = pointAir;
        GlobalPointSystem.Instance.pointEarth = pointEarth;
        GlobalPointSystem.Instance.pointWater = pointWater;
        GlobalPointSystem.Instance.tokenFire = tokenFire;
        GlobalPointSystem.Instance.tokenAir = tokenAir;
        GlobalPointSystem.Instance.tokenEarth = tokenEarth;
        GlobalPointSystem.Instance.tokenWater = tokenWater;
        GlobalPointSystem.Instance.personalityType = personalityType;
    }

    private void PersonalityText()
    {
        // Reached only from the final-screen branch of Start.
        personalityText.text = "Your personality type is " + personalityType + "\n Visit www.personality-quiz.example/type to learn more!";
    }
}
