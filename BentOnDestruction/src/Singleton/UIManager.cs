using UnityEngine;

namespace Singleton
{
    /// <summary>
    /// Persistent holder of the quiz panels that SceneLoader shows and hides; the first instance
    /// survives scene loads and later copies destroy themselves.
    /// </summary>
    public class UIManager : MonoBehaviour
    {
        public static UIManager Instance;

        public GameObject introPanel;
        public GameObject optionsPanel;
        public GameObject startPanel;
        public GameObject question_1Panel;
        public GameObject question_2Panel;
        public GameObject question_3Panel;
        public GameObject question_4Panel;
        public GameObject question_5Panel;
        public GameObject question_6Panel;
        public GameObject question_7Panel;
        public GameObject question_8Panel;
        public GameObject question_9Panel;
        public GameObject question_10Panel;
        public GameObject question_LastPanel;
        public GameObject LoadingPanel;

        private void Awake()
        {
            if (Instance == null)
            {
                DontDestroyOnLoad(gameObject);
                Instance = this;
            }
            else if (Instance != this)
            {
                Destroy(gameObject);
            }
        }
    }
}
