using System.Collections;
using UnityEngine;

public class PlaylistManager : MonoBehaviour
{
    [Header("Configuration")]
    [SerializeField] private AudioLibrary playlistLibrary; // Ta liste de musiques
    [SerializeField] private float fadeDuration = 2.0f;
    [SerializeField] private bool shuffle = false; // Mettre sur true pour mélanger
    
    /// <summary>
    /// Starts at -1 so the first sequential step lands on index 0.
    /// </summary>
    private int currentIndex = -1;
    private bool isTransitioning = false;
    private Coroutine filterCoroutine;

    void Start()
    {
        if (playlistLibrary == null || playlistLibrary.sounds.Count == 0)
        {
            return;
        }

        // Démarre la série de titres
        PlayNextTrack();
    }

    void Update(){
        // This is how the playlist advances: a new track starts whenever music has stopped and no
        // transition is pending. An AudioManager is required every frame.
        if(!AudioManager.instance.IsMusicPlaying && !isTransitioning){
            PlayNextTrack();
        }
    }
    /// <summary>
    /// Assigne l'index de la playlist au titre suivant et déclenche la transition
    /// </summary>
    public void PlayNextTrack()
    {
        // Requests during a transition are dropped, so crossfades never overlap.
        if (isTransitioning) return;
        if (playlistLibrary == null || playlistLibrary.sounds.Count == 0) return;
        // Shuffle can pick the track that is already playing.
        if (shuffle) { currentIndex = Random.Range(0, playlistLibrary.sounds.Count); }
        else
        {
            currentIndex++;
            if ( currentIndex >= playlistLibrary.sounds.Count ) { currentIndex = 0; } // Ferme la boucle
        }

        string nextMusicName = playlistLibrary.sounds[currentIndex].name;
        StartCoroutine(ExecuteTransition(nextMusicName));
    }

    private IEnumerator ExecuteTransition(string trackName)
    {
        // The lock is held for fadeDuration + 0.1 s (2.1 s by default), longer than the crossfade
        // passed to SwitchMusic.
        isTransitioning = true;

        // Switch avec ton AudioManager (crossfade automatique)
        AudioManager.instance.SwitchMusic(trackName, fadeDuration);

        // On attend que l'AudioManager finisse sa transition pour libérer l'accès
        yield return new WaitForSeconds(fadeDuration + 0.1f); 

        isTransitioning = false;
    }
}
