/*
 * Steps forward or backward through an AudioLibrary's tracks, wrapping at either end. It asks the
 * AudioManager to play the chosen track and shows the track's name in an optional text field.
 * Start plays the first track at once, and later changes crossfade over fadeDuration.
 */
using Unity.VisualScripting;
using UnityEngine;
using TMPro;

public class AudioSwitch : MonoBehaviour
{
    [Header("Réglages Playlist")]
    [SerializeField] private AudioLibrary musicLibrary;
    [SerializeField] private TextMeshProUGUI musicTitleText; // Le champ pour le texte UI
    
    [SerializeField] private float fadeDuration = 1.5f;
    private int currentIndex = 0;

    private void Start()
    {
        if (musicLibrary != null && musicLibrary.sounds.Count > 0)
        {
            UpdateMusic(true);
        }
    }

    public void NextTrack()
    {
        if (musicLibrary == null || musicLibrary.sounds.Count == 0) return;

        currentIndex++;
        if (currentIndex >= musicLibrary.sounds.Count) currentIndex = 0;
        
        UpdateMusic();
    }

    public void PreviousTrack()
    {
        if (musicLibrary == null || musicLibrary.sounds.Count == 0) return;

        // Wrap example: with 4 tracks at index 0, stepping back gives -1, which becomes 3.
        currentIndex--;
        if (currentIndex < 0) currentIndex = musicLibrary.sounds.Count - 1;

        UpdateMusic();
    }

    private void UpdateMusic(bool immediate = false)
    {
        // Callers have already rejected a null or empty library, and the wrap logic keeps
        // currentIndex in range.
        string name = musicLibrary.sounds[currentIndex].name;

        // Changement audio
        if (immediate) AudioManager.instance.PlayMusic(name);
        else AudioManager.instance.SwitchMusic(name, fadeDuration);
        
        // Changement UI
        if (musicTitleText != null)
        {
            musicTitleText.text = name;
        }
    }
}
