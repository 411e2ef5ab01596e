/*
 * Persistent singleton that tracks tutorial progress as an integer percentage, shown as a fill bar
 * and a text, plus a task-complete icon switched by CompleteTask.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.InputSystem;
using Online.Shared.Game;

public class Tuto_Manager : MonoBehaviour
{

    [SerializeField] private Image tutoProgressBar;
    [SerializeField] private GameObject taskCompleteIcon;
    [SerializeField] private TMP_Text tutoProgressText;
    public static Tuto_Manager instance;

    private int tutoProgressInt;

    private void Awake()
    {
        // A duplicate, e.g. from a reloaded scene, destroys itself, so the first instance keeps
        // its progress and its UI references.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);
    }
    void Start()
    {
        SetProgressUi();

    }
    public int GetProgress()
    {
        return tutoProgressInt;
    }
    public void AddProgress(int _progress)
    {
        // Progress is not clamped: adding past 100 shows e.g. "120%", while the Image keeps
        // fillAmount within 0–1.
        tutoProgressInt += _progress;
        SetProgressUi();
    }
    private void SetProgressUi()
    {
        // Dividing by 100f turns the int into a 0–1 fill; e.g. 45 gives 0.45.
        tutoProgressBar.fillAmount = tutoProgressInt / 100f;
        tutoProgressText.text = tutoProgressInt + "%";
    }
    public void CompleteTask(bool _isComplete)
    {
        taskCompleteIcon.gameObject.SetActive(_isComplete);
    }
}
