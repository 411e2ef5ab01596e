/*
 * Drives one enemy's visuals. Position and rotation are set from outside. Each health update
 * refreshes a fill bar, a damage pop-up and a material damage threshold, and team color tints the
 * model, the weapon and the shared explosion module. On death the collider is disabled, the Mort
 * animation plays to its end, and then the explosion fires at the enemy's position before the
 * object is destroyed. Awake finds the health bar and Start finds the module by name, so that
 * module must exist in the scene when the enemy starts.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Enemy_Object : TeamColorObserver
{
    [Header("Viluals :")]
    [SerializeField] private SkinnedMeshRenderer modelRenderer;
    [SerializeField] private SkinnedMeshRenderer weaponRenderer;
    private Dying_Explosion_Effect explosionEffect;

    [SerializeField] private Animator animator;
    [SerializeField] private DamagePopUpGenerator popUpGenerator;

    [Header("Data :")]
    private float maxLife = 100f;
    private float life = 100f;
    private Image imageHealth;

    private void Awake()
    {
        //parcours custom des enfants du transform parent pour récupérer qu'un seul composant Image qui compose le HUb life bar
        Transform t = GetComponentInChildren<Canvas>().transform;
        for (int index = 0; index < t.childCount; index++)
        {
            if (t.GetChild(index).CompareTag("Enemy_Health_Bar"))
            {
                imageHealth = t.GetChild(index).GetComponent<Image>();
                break;
            }
        }
    }

    private void Start()
    {
        // Every enemy resolves the same ExplosionModule object, and it acts as the template that
        // Explode clones.
        explosionEffect = GameObject.Find("ExplosionModule").GetComponent<Dying_Explosion_Effect>();
    }

    public void PlayDieEffect()
    {
        if (GetComponent<Collider>() != null)
        {
            GetComponent<Collider>().enabled = false;
        }
        StartCoroutine(DeathAnimation());
    }

    private IEnumerator DeathAnimation()
    {
        SetHealthAmount(0);
        PlayAnimByName("Mort");

        // Waiting one frame lets Animator.Play take effect before the state is read.
        yield return null;

        AnimatorStateInfo stateInfo;
        // The loop ends once the current state is no longer Mort or its normalized time reaches 1,
        // so a transition away from Mort also ends the wait.
        do
        {
            stateInfo = animator.GetCurrentAnimatorStateInfo(0);
            yield return null;
        }
        while (stateInfo.IsName("Mort") && stateInfo.normalizedTime < 1.0f);

        explosionEffect.Explode(transform.position);
        Destroy(gameObject);

        yield return null;
    }

    public void SetPosition(Vector3 _newPosition)
    {
        // Each call covers half the remaining distance. A target 8 units away ends 4, then 2, then
        // 1 unit away over repeated calls.
        transform.position = Vector3.Lerp(transform.position, _newPosition, 0.5f);
    }

    public void SetRotation(Quaternion _newRotation)
    {
        transform.rotation = _newRotation;
    }

    public void SetBuffed(Enemy.EnemyTypes _enemyType, float _buffMultiplier = 1.5f)
    {
        // Flying enemies scale only the canvas and the animator's object. Other types scale the
        // root, which enlarges all children. The default 1.5 turns scale 1 into 1.5, and a second
        // call gives 2.25.
        if (_enemyType == Enemy.EnemyTypes.FLY)
        {
            Transform t = GetComponentInChildren<Canvas>().transform;
            Transform a = GetComponentInChildren<Animator>().transform;

            t.localScale *= _buffMultiplier;
            a.localScale *= _buffMultiplier;
        }
        else {
            transform.localScale *= _buffMultiplier;
        }     
    }

    public void SetHealthAmount(float _amount)
    {
        // The pop-up shows the drop from the previous value, truncated to an int. Setting life
        // from 100 to 55 shows 45 in orange, because any drop of 40 or more is orange.
        float diffLife = life - _amount;

        if (popUpGenerator != null)
        {
            popUpGenerator.CreatePopUp(((int)diffLife).ToString(), diffLife >= 40f ? Color.orange : Color.white);
        }
        life = _amount;

        if (imageHealth != null)
        {
            // Fill is life over maxLife, so 25 of 100 gives 0.25.
            imageHealth.fillAmount = (life) / (maxLife);
        }   
        
        if (modelRenderer != null)
        {
            for (int index = 0; index < modelRenderer.materials.Length; index++)
            {
                // The threshold rises from 0 at full health to 1 at zero health.
                // Renderer.materials works on this renderer's own instanced materials.
                modelRenderer.materials[index].SetFloat("_DamageThreshold", 1 - life / maxLife);
            }
        }
    }

    public void SetHealthMaxAmount(float _amount)
    {
        // Resets current life to the new maximum without touching the bar, the pop-up or the
        // materials.
        maxLife = _amount;
        life = maxLife;
    }

    public void PlayAnimByName(string _animName, int _layer = 0, float _normalizedTime = 0)
    {
        if (_animName != null)
        {
            animator.Play(_animName, _layer, _normalizedTime);
        }
        else {
            Debug.Log("The _animName transmitted as argument in the PlayAnimByName() function was null -> (Enemy_Object.cs file)");
        }
    }

    protected override void OnColorUpdated(Color newColor)
    {
        if (modelRenderer != null)
        {
            for (int index = 0; index < modelRenderer.materials.Length; index++)
            {
                modelRenderer.materials[index].SetColor("_PlayerColor", newColor);
            }
        }

        if (weaponRenderer != null)
        {
            for (int index = 0; index < weaponRenderer.materials.Length; index++)
            {
                weaponRenderer.materials[index].SetColor("_PlayerColor", newColor);
            }
        }

        // explosionEffect is only set in Start, so colors that arrive earlier skip it. Since every
        // enemy shares the module, the last enemy to receive a color decides its tint.
        if (explosionEffect != null)
        {
            explosionEffect.GetComponentInChildren<MeshRenderer>().material.SetColor("_PlayerColor", newColor);
            explosionEffect.GetComponentInChildren<ParticleSystemRenderer>().material.SetColor("_Color", newColor);
            explosionEffect.GetComponentInChildren<ParticleSystemRenderer>().trailMaterial.SetColor("_Color", newColor);
        }
    }
}
