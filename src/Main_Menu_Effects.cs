/*
 * Animates the main menu. MouseOver is true while the pointer is on the left half of the screen,
 * and every 10 s the player animator gets Cut or Check with equal chance, since Random.Range(0, 2)
 * returns 0 or 1.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class Main_Menu_Effects : MonoBehaviour
{
    private InputAction mousePos;
    float timer = 10;
    Animator anim;
    [SerializeField] Animator playerAnim;

    private void Start()
    {
        anim = GetComponent<Animator>();
        mousePos = InputSystem.actions.FindAction("Point");
    }

    private void Update()
    {      
        anim.SetBool("MouseOver",mousePos.ReadValue<Vector2>().x < Screen.width/2f);

        timer -= Time.deltaTime;
        if(timer <= 0)
        {
            timer = 10;

            if(Random.Range(0, 2) < 1)
                playerAnim?.SetTrigger("Cut");
            else
                playerAnim?.SetTrigger("Check");
        }
    }
}
