using System;
using Unity.Cinemachine;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.VFX;

public class Ranged_Weapon : TeamColorObserver, IWeapon, IWeaponFeedback
{
    [Header("References")]
    [SerializeField] private Transform shootOrigin;
    [SerializeField] private Transform player;
    [SerializeField] protected LayerMask hitMask;

    [Header("Weapon settings")]
    [SerializeField] protected float fireRate = 0.25f;
    [SerializeField] private float range = 100f;
    [SerializeField] protected float damage = 10f;

    [Header("Dynamic Spread - Distance")]
    [SerializeField] protected bool spreadWithDistance = true;
    [SerializeField] private float distanceStart = 10f;    // Distance à partir de laquelle l'ouverture commence à augmenter
    [SerializeField] private float distanceEnd = 80f;      // Distance maximale d'ouverture
    [SerializeField] private float maxExtraSpreadByDistance = 3f; // Degrés supplémentaires ajoutés à la distance maximale.
    [SerializeField] private AnimationCurve distanceSpreadCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

    [Header("Dynamic Spread - Consecutive shots (Bloom)")]
    [SerializeField] protected bool spreadWithBloom = true;
    [SerializeField] private float bloomPerShot = 0.2f;     // Degrés d'ouverture ajoutés à chaque tir
    [SerializeField] protected float bloomMax = 2.5f;         // Limite maximale d'ouverture par chainage de bloom
    [SerializeField] private float bloomRecovery = 8f;      // Vitesse à laquelle le bloom retourne à 0 (Degrés/seconde)
    [SerializeField] private float chainResetDelay = 0.25f; // Temps maximal entre 2 tirs pour maintenir le bloom

    [Header("Spread")]
    [SerializeField] private float spreadAngle = 1.5f; // Angle de propagation de l'arme en degré
    [SerializeField] private bool useSpread = true; // Si true, active le spread de l'arme

    [Header("Bullet Trail")]
    [SerializeField] private GameObject trailPrefab; // Préfab de traînée simple logique

    [Header("Impact FX")]
    [SerializeField] private GameObject impactDecalPrefab;

    [Header("Ammunition")]
    [SerializeField] protected int maxAmmo = 30;
    protected float currentAmmo;
    protected float lastShootTime;
    protected float nextShootTime;

    [Header("Audio")]
    [SerializeField] private string shootSoundName = "Shoot";

    [Header("Reaload setting")]
    [SerializeField] private float reloadRate = 10f; // Vitesse de rechargement en munitions/sec
    [SerializeField] private float reloadDelay = 1.5f; // Délai en secondes avant de commencer la regen

    [Header("CameraReferences")]
    [SerializeField] private Camera weaponCamera;
    [SerializeField] private CinemachineImpulseSource cinemachineImpulseSource;

    [Header("Aim Settings")]
    [SerializeField] private bool useAimPrecision = true;

    [Range(0f, 1f)]
    [SerializeField] private float aimSpreadMultiplier = 0.4f;

    [SerializeField] private ProceduralRecoil cameraRecoil;
    [SerializeField] private ProceduralRecoil weaponRecoil;

    [SerializeField] private float decalLifetime = 10f;

    [SerializeField] private GameObject weaponPrefab;

    private InputAction aimAction;

    protected float currentBloom;
    private float lastBloomShotTime = -999f;

    [Header("Splash Shoot")]
    [SerializeField] private VisualEffect slashVFXPrefab; // Drag and drop your VFX prefab here
    [SerializeField] private string vfxColorParameter = "Main_Color"; // The name of the exposed color property

    [Header("StatContainer")]
    [SerializeField] private StatContainer stats;

    private Weapon_Config weaponConfig;
    private WeaponController controller;

    private WeaponAnimation weaponAnim;

    public Action<float, int> OnAmmoChanged;

    public Material brushMaterial;
    public Transform ShootOrigin { get => shootOrigin; }

    public float Range { get => range; }

    public bool UseSpread { get => useSpread; }

    public bool Debug_InfiniteAmmo { get; set; }

    public RenderTexture paintRT; // Reference to our mask RT

    private SkinnedMeshRenderer weaponRenderer; // Stocke la référence au renderer
    private Material instancedWeaponMaterial; // Instance unique du matériau d'arme
    private float currentPower;

    [Header("Weapon Heat FX")]
    [SerializeField] private float powerAddedPerShot = 0.25f;
    [SerializeField] private float powerCooldownRate = 3f;  
    [SerializeField] private float minPower = 0.05f;
    [SerializeField] private float maxPower = 1f;

    // Définition des propriétés du Shader
    [SerializeField] private string powerPropertyName = "_Power";
    private string emissivePropertyName = "_Emissive";

    private int powerPropertyID;
    private int emissivePropertyID;

    private int shooterID;

    /// <summary>
    /// SetWeaponConfig must be called before Init, since ApplyConfig reads weaponConfig. Init must
    /// also run before the first Update, which uses aimAction.
    /// </summary>
    public void Init()
    {
        controller = GetComponentInParent<WeaponController>();

        powerPropertyID = Shader.PropertyToID(powerPropertyName);
        emissivePropertyID = Shader.PropertyToID(emissivePropertyName);

        currentPower = minPower;

        // Récupérer le renderer s'il est déjà spawn
        SkinnedMeshRenderer[] renderers = weaponPrefab.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        // The first SkinnedMeshRenderer tagged Weapon is used, with inactive children included.
        foreach (var r in renderers)
        {
            if (r.CompareTag("Weapon"))
            {
                weaponRenderer = r;
                break; // On a trouvé ce qu'on cherchait, on quitte la boucle
            }
        }

        if (weaponRenderer != null)
        {
            // Renderer.materials returns per-renderer instances, so heat and emissive changes
            // touch only this weapon.
            instancedWeaponMaterial = weaponRenderer.materials[0];
            instancedWeaponMaterial.SetFloat(powerPropertyID, currentPower);
            instancedWeaponMaterial.SetColor(emissivePropertyID, colorTeam);
        }
        else
        {
            Debug.LogError("Impossible de trouver un SkinnedMeshRenderer avec le tag 'Weapon' dans les enfants de weaponPrefab.");
        }

        if (slashVFXPrefab != null)
        {
            slashVFXPrefab.SetVector4(vfxColorParameter, colorTeam);
        }

        aimAction = InputSystem.actions.FindAction("Aim");

        // Overwrites the inspector values with the config and refills ammo to maxAmmo.
        ApplyConfig();
        if(weaponPrefab != null)
        { 
        weaponAnim = weaponPrefab.GetComponent<WeaponAnimation>();
            //if not on the root, search in children
            if(weaponAnim == null)
            {
                weaponAnim = weaponPrefab.GetComponentInChildren<WeaponAnimation>();
            }
        }

        if (player != null && player.TryGetComponent<Player_Health>(out Player_Health _pH))
        {
            // Without a Player_Health on player, shooterID stays 0 in damage reports.
            shooterID = _pH.DamageableID;
        }
    }

    void Update()
    {
        HandleAmmoRecharge();

        if (instancedWeaponMaterial != null)
        {
            // Each frame, power moves a fraction deltaTime × powerCooldownRate of the way back
            // toward minPower.
            currentPower = Mathf.Lerp(currentPower, minPower, Time.deltaTime * powerCooldownRate);
            instancedWeaponMaterial.SetFloat(powerPropertyID, currentPower);
        }

        // Gestion de la récupération du bloom dans le temps
        if (spreadWithBloom && currentBloom > 0f)
        {
            currentBloom = Mathf.MoveTowards(currentBloom, 0f, bloomRecovery * Time.deltaTime);
        }

        // FOV is requested every frame while aim is held, and reset once on release.
        if(aimAction.IsPressed())
        {
            AimWeapon(true);
        }

        if (aimAction.WasReleasedThisFrame())
        {
            AimWeapon(false);
            if (weaponAnim != null)
                weaponAnim.SetAiming(false);
        }
    }

    // Utilisé pour recharger les munitions en délaissant le tir
    public void HandleAmmoRecharge()
    {
        if (currentAmmo >= maxAmmo)
            return;

        // Regeneration waits reloadDelay seconds after the last spent round. With rate 10 and
        // delay 1.5, an empty 30-round magazine is full 4.5 s after the last shot.
        if (Time.time - lastShootTime < reloadDelay)
            return;

        currentAmmo += reloadRate * Time.deltaTime;
        currentAmmo = Mathf.Min(currentAmmo, maxAmmo);
        // currentAmmo is a float, so listeners get fractional values on every regenerating frame.
        NotifyAmmoChange();
    }

    // Permet de savoir si on peus tirer. En prenant en compte le delay entre les tirs et la condition des munitions
    public bool CanShoot()
    {
        // Any ammo above 0 allows a shot, including a fraction left by regeneration.
        return Time.time >= nextShootTime && (Debug_InfiniteAmmo || currentAmmo > 0);
    }

    // Logique de tir d'une balle via un raycast. Gère l'ouverture dynamique
    public void Shoot()
    {
        if (!CanShoot())
            return;

        // Infinite ammo spends no round and leaves lastShootTime alone, so these shots do not
        // pause regeneration.
        if (!Debug_InfiniteAmmo)
        {
            currentAmmo--;
            lastShootTime = Time.time;
            NotifyAmmoChange();
        }

        // The cooldown runs from this shot: with fireRate 0.25 the next shot is allowed 0.25 s
        // later in either ammo mode.
        nextShootTime = Time.time + fireRate;

        // The aim ray leaves the main camera's viewport centre. The bullet then flies from
        // shootOrigin toward the point this ray finds, so it converges on what the crosshair
        // covers.
        Ray baseRay = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f));

        Vector3 targetPoint;

        if (Physics.Raycast(baseRay, out RaycastHit hit, range, hitMask, QueryTriggerInteraction.Ignore))
        {
            targetPoint = hit.point;
        }
        else
        {
            // With nothing within range, the target is range metres along the view ray.
            targetPoint = baseRay.origin + baseRay.direction * range;
        }

        Vector3 correctedShootOrigin = GetCorrectedShootOrigin();

        // Calcul direction finale avec spread dynamique
        // On passe la distance du hit pour calculer l'ouverture selon la distance
        Vector3 dirFromCenter = (targetPoint - correctedShootOrigin).normalized;
        Vector3 dirFromWeapon = (targetPoint - shootOrigin.position).normalized;
        // Gestion de l'ouverture dynamique en fonction de la distance

        UpdateBloomOnShot();

        // Bloom was updated just before this, so the spread of this shot already includes its own
        // bloom step.
        float distanceToTarget = Vector3.Distance(shootOrigin.position, targetPoint);
        Vector3 finalDirection = GetSpreadDirection(dirFromWeapon, distanceToTarget);

        // Réduction de l'ouverture selon le Multiplayr ADS
        if (aimAction.IsPressed())
        {
            // Blends from the unspread to the spread direction: spreadMultADS 0 removes spread
            // while aiming, 1 keeps all of it. This stacks with aimSpreadMultiplier when
            // useAimPrecision is on.
            finalDirection = Vector3.Lerp(dirFromWeapon, finalDirection, weaponConfig.spreadMultADS);
        }

        dirFromCenter = GetSpreadDirection(dirFromCenter, Vector3.Distance(correctedShootOrigin, targetPoint));
        // Trail visuel
        SpawnTrail(correctedShootOrigin, finalDirection);

        PlayAttackFeedback();

        // The controller passes the shot on: WeaponController_Online sends it to the server, or
        // resolves it at once outside an online game.
        if (controller != null) controller.OnShootRequest?.Invoke(shootOrigin.position, finalDirection);

        // Calcul du raycast de tir, input pour appliquer les dégats
        if (Physics.Raycast(new Ray(shootOrigin.position, finalDirection), out RaycastHit shootHit, range, hitMask, QueryTriggerInteraction.Ignore))
        {
            // A collider tagged BulletsTrail ends the shot with no debug record and no decal.
            if(shootHit.collider.CompareTag("BulletsTrail")) return;

            GetComponent<Ranged_Weapon_Debug>()?.RegisterImpact(
            shootHit.point,    // position EXACTE de l'impact RayCast
            shootHit.normal    // normale de la surface touchée
            );

            SpawnImpact(shootHit, finalDirection);
        }
    }

    // Lance une trainée visuelle sur la balle
    protected void SpawnTrail(Vector3 origin, Vector3 direction)
    {
        if (trailPrefab == null) return;

        GameObject trailObj = Instantiate(trailPrefab, origin, Quaternion.LookRotation(direction));

        Renderer rend = trailObj.GetComponent<Renderer>();

        if (rend != null)
        {
            // On modifie la couleur principale du shader
            rend.material.SetColor("_Color", colorTeam);
        }

       TrailRenderer tr = trailObj.GetComponent<TrailRenderer>();
        if (tr != null)
        {
            // On crée un dégradé avec la colorTeam
            Gradient trailGradient = new Gradient();
            trailGradient.SetKeys(
                new GradientColorKey[]
                {
                    new GradientColorKey(colorTeam, 0f),
                    new GradientColorKey(colorTeam, 1f)
                },
                new GradientAlphaKey[]
                {
                    new GradientAlphaKey(1f, 0f),
                    new GradientAlphaKey(0f, 1f)
                }
            );
            tr.colorGradient = trailGradient;
        }
    }

    #region Méthode qui gère le bloom au fur et à mesure 

    //appliquer le bloom si il y a un tir en chaîne
    private void UpdateBloomOnShot()
    {
        if (!spreadWithBloom) return;

        float timeSinceLastShot = Time.time - lastBloomShotTime;

        // Si le délai max entre les tirs est dépassé. On reset la valeur de l'ouverture en chaîne
        float maxCooldown = Mathf.Max(chainResetDelay, fireRate * 1.1f);

        // The chain survives a gap of max(chainResetDelay, fireRate × 1.1). With 0.25 and 0.25
        // that is 0.275 s, so firing at full rate always chains. A shot after a longer gap resets
        // bloom to 0 instead of adding to it.
        if (timeSinceLastShot > maxCooldown)
        {
            currentBloom = 0f;
        }
        else
        {
            // Each chained shot adds bloomPerShot, up to bloomMax. With 0.2 and 2.5 the cap is hit
            // on the 13th chained shot. Update drains 2.5 degrees in about 0.31 s at 8 per second.
            currentBloom += bloomPerShot;
            currentBloom = Mathf.Min(currentBloom, bloomMax);
        }

        lastBloomShotTime = Time.time;
    }
    #endregion

    #region Méthode qui gère le spread avec la distance

    private float GetDistanceExtraSpread(float distance)
    {
        if (!spreadWithDistance) return 0f;

        // InverseLerp clamps t to 0..1. Closer than distanceStart adds nothing, and beyond
        // distanceEnd adds the full maximum. With 10, 80 and 3 degrees, 45 m gives t = 0.5, which
        // the default ease curve keeps at 0.5, adding 1.5 degrees.
        float t = Mathf.InverseLerp(distanceStart, distanceEnd, distance);
        float curveT = distanceSpreadCurve.Evaluate(t);
        return maxExtraSpreadByDistance * curveT;
    }
    #endregion

    #region MeThode qui gère le spread total

    public float GetCurrentTotalAngle(float? distance = null)
    {
        float totalAngle = spreadAngle;    // On initialise avec notre ouverture de base

        // Without a distance, the spread is the one at the full range.
        totalAngle += GetDistanceExtraSpread(distance ?? range); // L'ouverture en fonction de la distance
        totalAngle += spreadWithBloom ? currentBloom : 0f; // On ajoute l'ouverture du bloom

        // On applique le viseur si l'arme vise
        if (useAimPrecision && aimAction.IsPressed())
        {
            // Aiming scales the whole sum (base, distance and bloom): 0.4 turns 4 degrees into
            // 1.6.
            totalAngle *= aimSpreadMultiplier; // On réduit l'ouverture quand on vise
        }

        // Negative settings can push the sum below 0. Clamping makes GetSpreadDirection return the
        // direction unchanged.
        return Mathf.Max(0f, totalAngle);   // On retournr l'angle final en gardant 0 comme ouverture minimale
    }

    #endregion


    #region Méthode qui applique selon les valeurs résultante, l'ouverture en spread sur l'arme
    /// <summary>
    /// Méthode qui applique l'ouverture sur l'arme a chaque tir effectué
    /// </summary>
    /// <param name="forward">Direction ou l'arme vise</param>
    /// <param name="distance">Distance déjà calculé par le raycat de visée plus haut</param>
    /// <returns></returns>
    private Vector3 GetSpreadDirection(Vector3 forward, float distance)
    {
        if (!useSpread) return forward;

        float totalAngle = GetCurrentTotalAngle(distance);
        if (totalAngle <= 0f) return forward;

        // The offset is uniform inside a disc of radius totalAngle degrees, used as pitch (x) and
        // yaw (y), with no roll.
        Vector2 randomCircle = UnityEngine.Random.insideUnitCircle * totalAngle;
        Quaternion spreadRotation = Quaternion.Euler(randomCircle.x, randomCircle.y, 0);
        return spreadRotation * forward;
    }

    #endregion

    // utile pour la capacité bullet time
    public Vector3 GetBaseShootDirection()
    {
        // Without a main camera, this aims along this object's forward. The result starts at
        // shootOrigin and carries no spread or bloom.
        Ray ray = Camera.main != null ?
            Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f)) :
            new Ray(transform.position, transform.forward);

        Vector3 targetPoint = Physics.Raycast(ray, out RaycastHit hit, range, hitMask)
            ? hit.point
            : ray.origin + ray.direction * range;

        return (targetPoint - shootOrigin.position).normalized;
    }

    public bool ApplyDamage(RaycastHit _hit, bool _doDamages, out int _hitID, out float _damages)
    {
        // The reported damage is base damage times the DAMAGE stat, whether or not it is applied,
        // so callers can query without hurting. Misses report -1 for both outputs.
        if (_hit.collider.TryGetComponent(out IDamageable _dmg))
        {
            //apply damages ?
            if(_doDamages)
                _dmg.TakeDamage(damage * stats.stats[StatType.DAMAGE].GetValue(),transform.position - _hit.point, shooterID,false,false,false);

            _hitID = _dmg.DamageableID;
            _damages = damage * stats.stats[StatType.DAMAGE].GetValue();

            return true;
        }
        else
        {
            _hitID = -1;
            _damages = -1f;
            return false;
        }
    }

    private bool IsNearSurface(Vector3 point, Vector3 direction, float distance, LayerMask mask)
    {
        // Probes start 0.05 above the point. A wall hit up to 0.2 above a floor counts as touching
        // it.
        return Physics.Raycast(point + Vector3.up * 0.05f, direction, distance, mask);
    }

    private bool IsWall(Vector3 normal)
    {
        // Downward-facing normals such as ceilings also count here, since their dot is negative.
        return Vector3.Dot(normal, Vector3.up) < 0.2f; // presque vertical
    }

    private bool IsFloor(Vector3 normal)
    {
        return Vector3.Dot(normal, Vector3.up) > 0.8f; // presque horizontal
    }

    private bool IsWallFloorCorner(RaycastHit hit, LayerMask mask)
    {
        Vector3 n = hit.normal.normalized;
        Vector3 p = hit.point;

        bool wall = IsWall(n);
        bool floor = IsFloor(n);

        // Slopes with a dot between 0.2 and 0.8 are never treated as corners.
        if (!wall && !floor) return false;

        // Cas 1 : mur dont le reste est en contact avec un sol
        bool wallTouchingFloor = IsNearSurface(p, Vector3.down, 0.25f, mask);

        // Cas 2 : sol dont un côté touche un mur
        bool floorTouchingWall =
            IsNearSurface(p, Vector3.forward, 0.25f, mask) ||
            IsNearSurface(p, Vector3.back, 0.25f, mask) ||
            IsNearSurface(p, Vector3.left, 0.25f, mask) ||
            IsNearSurface(p, Vector3.right, 0.25f, mask);

        return (wall && wallTouchingFloor) || (floor && floorTouchingWall);
    }


    
    // Spawn du decal d'impact, orienté selon la surface touchée et la direction du tir.
    public void SpawnImpact(RaycastHit hit, Vector3 shootDir)
    {
        // Normale de la surface
        Vector3 normal = hit.normal.normalized;

        // Angle entre la surface et la verticale
        float angle = Vector3.Angle(Vector3.up, normal);

        // Dernière correction pour les coins mur/sol
        if (IsWallFloorCorner(hit, hitMask))
        {
            // At a wall/floor corner, the surface angle is replaced by a random tilt of 40 to 45
            // degrees.
            angle = UnityEngine.Random.Range(40f, 45f);
        }

        // --- Calcul de la direction du sol dans le plan XZ ---
        // On projette le shootDir pour obtenir seulement la direction horizontale
        Vector3 flatDir = new Vector3(shootDir.x, 0f, shootDir.z);
        // A shot straight up or down has no horizontal part, so world forward supplies the yaw.
        if (flatDir.sqrMagnitude < 0.001f) // cas vertical pur
            flatDir = Vector3.forward;
        flatDir.Normalize();

        // --- Calcul de la rotation ---
        // D'abord on crée la rotation qui tourne le decal pour être parallèle à la surface verticale
        Quaternion surfaceRot = Quaternion.AngleAxis(
            Mathf.Atan2(flatDir.x, flatDir.z) * Mathf.Rad2Deg, // yaw pour suivre la direction de chasse
            Vector3.up
        ) * Quaternion.AngleAxis(
            angle, // pitch pour être vertical
            Vector3.right
        );

        // Spawn du decal
        GameObject impact = Instantiate(impactDecalPrefab);

        Renderer rend = impact.GetComponent<Renderer>();

        if (rend != null)
        {
            // On modifie la couleur du DECAL dans le shader (_BaseColor)
            rend.material.SetColor("_BaseColor", colorTeam);
            // That material is this decal's own copy: it goes with the decal.
            Destroy(rend.material, decalLifetime);
        }

        if(hit.collider.TryGetComponent<IDamageable>(out IDamageable _dmg))
        {
            // Decals on damageable objects follow them. Position and rotation are set in world
            // space afterwards, so the decal still lands on hit.point, but its scale combines with
            // the parent's.
            impact.transform.SetParent(hit.transform, false);
        }

        // The decal prefab must carry an ImpactDecalRandomizer.
        impact.GetComponent<ImpactDecalRandomizer>().playerOwner = player;
        impact.transform.position = hit.point;
        impact.transform.rotation = surfaceRot;
        impact.transform.localScale = impact.transform.localScale * UnityEngine.Random.Range(1f, 3f);

        // Every decal is destroyed after decalLifetime seconds, parented or not.
        Destroy(impact, decalLifetime); // durée dépendant du tir
    }


    // Méthode à appeler à chaque tir réussi
    public void PlayAttackFeedback()
    {
        if (weaponAnim != null)
        {
            weaponAnim.SetShooting();
        }

        // ==========================================
        // 03 - Déclenchement du VFX Splash
        // ==========================================

        if (slashVFXPrefab != null)
        {
            slashVFXPrefab.SetVector4(vfxColorParameter, colorTeam);
            slashVFXPrefab.Play(); // Restarts the visual effect cleanly on every shot
        }

        // Ajoute la poussée de chaleur
        if (instancedWeaponMaterial != null)
        {
            // From 0.05 with 0.25 per shot, the fourth quick shot reaches the 1.0 cap.
            currentPower += powerAddedPerShot;
            currentPower = Mathf.Min(currentPower, maxPower); // On bloque à 100%
            instancedWeaponMaterial.SetFloat(powerPropertyID, currentPower);
        }

        // Récupérer le recoil partagé depuis la caméra
        ST_Local_Camera_Rig CamRig = ST_Local_Camera_Rig.Instance;

        if (CamRig != null)
        {
            // On applique un recul juste sur la caméra (pas l'arme)
            CamRig.AddRecoil(new Vector2(0f, -0.05f), 0.2f);
        }

        //applique un recul visuel
            cameraRecoil.ApplyRecoil(1f);
            // Both recoil references are used without null checks and must be assigned.
            weaponRecoil.ApplyRecoil(1f);

        // Jouer le son à chaque tir
        if (AudioManager.instance != null)
        {
            AudioManager.instance.PlaySound(shootSoundName, gameObject, true);
            AudioManager.instance.SetRandomPitch(shootSoundName, gameObject, 0.8f, 1.2f);
        }
    }

    public void AimWeapon(bool _aiming)
    {
        ST_Local_Camera_Rig CamRig = ST_Local_Camera_Rig.Instance;

        if (CamRig != null)
        {
            if (_aiming)
                CamRig.SetFOV(40, true, 12);
            else
                CamRig.ResetFOV(true, 12);
        }

    }

    // Si l'arme est trop loin, le shootOrigin est corrigé au barrel
    protected Vector3 GetCorrectedShootOrigin()
    {
        // The barrel's screen position in the weapon camera is re-projected through the main
        // camera at depth 0.5, so trails appear to leave the drawn barrel.
        if (weaponCamera == null || Camera.main == null)
        {
            return shootOrigin.position;
        }

        // 1. Obtenir position écran du shootOrigin selon le point de vue de l'arme
        Vector3 weaponScreenPos = weaponCamera.WorldToScreenPoint(shootOrigin.position);

        // 2. Utiliser cette position écran comme base pour un raycast depuis la caméra principale
        float maxDistance = 0.5f; // Distance max corrigée
        Ray screenRay = Camera.main.ScreenPointToRay(new Vector3(weaponScreenPos.x, weaponScreenPos.y, 0f));

        if (Physics.Raycast(screenRay, out RaycastHit hit, maxDistance, hitMask))
        {
            // A surface nearer than 0.5 pulls the origin 0.05 in front of it, but never nearer
            // than 0.1. A hit at 0.3 gives depth 0.25, one at 0.12 gives 0.1.
            maxDistance = Mathf.Max(0.1f, hit.distance - 0.05f);
        }

        // 3. Reprojeter la position écran en position monde avec la profondeur souhaitée
        return Camera.main.ScreenToWorldPoint(new Vector3(weaponScreenPos.x, weaponScreenPos.y, maxDistance));
    } 

    private void NotifyAmmoChange()
    {

        // Si tu as une interface UI existante, elle reste compatible
        OnAmmoChanged?.Invoke(currentAmmo, maxAmmo);

        // Si tu utilises le UnityEvent du WeaponController (alternative propre et intégrée)
        if (controller != null)
        {
            // The controller event receives the same values as OnAmmoChanged.
            controller.onAmmoChanged?.Invoke(currentAmmo, maxAmmo);
        }
    }


    /// <summary>
    /// ///////// Utile pour la capacité et les décharges d'arme
    /// </summary>
    /// 

    #region For charge Management

    private void ApplyConfig()
    {
        fireRate = weaponConfig.fireRate;
        range = weaponConfig.range;
        damage = weaponConfig.damage;
        useSpread = weaponConfig.useSpread;
        spreadAngle = weaponConfig.spreadAngle;
        spreadWithDistance = weaponConfig.spreadWithDistance;
        distanceEnd = weaponConfig.distanceEnd;
        distanceStart = weaponConfig.distanceStart;
        maxExtraSpreadByDistance = weaponConfig.maxExtraSpreadByDistance;
        distanceSpreadCurve = weaponConfig.distanceSpreadCurve;
        spreadWithBloom = weaponConfig.spreadWithBloom;
        bloomPerShot = weaponConfig.bloomPerShot;
        bloomMax = weaponConfig.bloomMax;
        bloomRecovery = weaponConfig.bloomRecovery;
        chainResetDelay = weaponConfig.chainResetDelay;
        maxAmmo = weaponConfig.maxAmmo;
        reloadRate = weaponConfig.reloadRate;
        reloadDelay = weaponConfig.reloadDelay;
        hitMask = weaponConfig.hitMask;

        currentAmmo = maxAmmo;
        NotifyAmmoChange();
    }

    public void SetWeaponConfig(Weapon_Config _weapon_Config)
    {
        weaponConfig = _weapon_Config;
    }

    public void SetAndApplyWeaponConfig(Weapon_Config _weapon_Config)
    {
        weaponConfig = _weapon_Config;
        ApplyConfig();
    }

    #endregion

    #region pour la gestion de la couleur d'équipe
    /// <summary>
    /// Trails and decals read colorTeam when spawned, so existing ones keep their old colour.
    /// </summary>
    protected override void OnColorUpdated(Color newColor)
    {
        // Mise à jour visuelle ici
        if (instancedWeaponMaterial != null)
        {
            instancedWeaponMaterial.SetColor(emissivePropertyID, newColor);
        }

        if (slashVFXPrefab != null)
        {
            slashVFXPrefab.SetVector4(vfxColorParameter, newColor);
        }

        Debug.Log("L'arme a changé de couleur !");
    }
    #endregion
}
