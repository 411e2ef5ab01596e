/*
 * Singleton that flashes a speed-line effect: each AddLines call instantiates the line prefab
 * under the shader canvas and destroys that copy 0.3 seconds later, so calls close together stack
 * several lines.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Utilities;

public class ST_Speed_Lines : MonoBehaviour {
    private InputAction dashAction; 
    
    [SerializeField] private Transform shaderCanvasTransf;
    [SerializeField] private GameObject speedLineImage;

    public static ST_Speed_Lines Instance;
    void Awake() {
        // A duplicate destroys its GameObject and leaves Instance unchanged.
        if (Instance != null && Instance != this) {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }
    void Start() { dashAction = InputSystem.actions.FindAction("Dash"); }

    public void AddLines(bool _smoothed) {
        GameObject line; 
        line = Instantiate(speedLineImage, shaderCanvasTransf);
        Destroy(line, 0.3f);
    }
}
