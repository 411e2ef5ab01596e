// The start: the enemy prefabs. On the server, the rooms' Enemy_Spawners instantiate Cac(), Dist() and Fly() (Enemy: the
// AI that chases, attacks and dies); on a client, LobbyObject instantiates CacMirror(), DistMirror() and FlyMirror()
// (Enemy_Object: the mirror that the enemy snapshots move and the hits update). Only the components and serialized fields
// that the scripts use; missing art (meshes, animator controllers, sprites) is a blank placeholder.
//
// Layout of an AI enemy (root on the Default layer, which the weapons' hitMask holds and the enemies' target mask, the
// Player_Damageable layer, does not):
//   Enemy_X        Enemy, NavMeshAgent, Rigidbody (no gravity: the agent carries it; the knockback force pushes it), a
//                  trigger capsule (its presence, switched off by the death state), ExplosionModuleProvider
//     Model        Animator, SkinnedMeshRenderer (modelRenderer)
//       Weapon_Mesh  SkinnedMeshRenderer (weaponRenderer)
//     Canvas       Canvas: HealthBarBG, HealthBar (Image tagged Enemy_Health_Bar), DamagePopUp (DamagePopUpGenerator)
//     Hitbox_Body, Hitbox_Head   solid colliders with Hitbox: what the players' shots hit (Enemy.SetupHitboxes routes them)
//     DIST: Weapon_Right / Weapon_Left (tagged Right_Weapon / Left_Weapon), FLY: Weapon (rightWeapon): Enemy_Weapon, Muzzle
// A mirror has the same Model and Canvas under an Enemy_Object whose solid root collider the local weapon's ray hits.
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using TMPro;
using static Host.Scenes;

namespace Host
{
    public static class EnemyPrefabs
    {
        /// <summary>The scene object that Enemy and Enemy_Object look up by name (GameObject.Find) and that Explode clones.</summary>
        public const string ExplosionModuleName = "ExplosionModule";
        /// <summary>Animator states: Enemy plays these names, sends them in the snapshots, and the mirrors play them back.</summary>
        public const string Run = "Course", Attack = "Attack", Death = "Mort";
        /// <summary>Seconds of the "Mort" clip: Enemy and Enemy_Object destroy the body when it ends.</summary>
        public const float DeathLength = 1.2f;
        /// <summary>Seconds of an attack clip, per type: melee hits at 20% and 60% of it, DIST shoots at 30% and 80%, FLY at 40%.</summary>
        public const float CacAttackLength = 1.2f, DistAttackLength = 1.6f, FlyAttackLength = 1.2f;
        /// <summary>Enemy_Bullet: metres a second, and damage to a player.</summary>
        public const float BulletSpeed = 15f, BulletDamage = 8f;

        static GameObject cac, dist, fly, cacMirror, distMirror, flyMirror, bullet, popUp, explosion, explosionDecal;

        /// <summary>The melee enemy (Enemy_Spawner.EnemyCacPrefab): walks up to a player and hits twice a swing.</summary>
        public static GameObject Cac() => cac ??= BuildEnemy(Enemy.EnemyTypes.CAC);
        /// <summary>The ranged enemy (Enemy_Spawner.EnemyDistPrefab): stops at range and fires both hands' weapons.</summary>
        public static GameObject Dist() => dist ??= BuildEnemy(Enemy.EnemyTypes.DIST);
        /// <summary>The flying enemy (Enemy_Spawner.EnemyFlyPrefab): hovers and fires one weapon.</summary>
        public static GameObject Fly() => fly ??= BuildEnemy(Enemy.EnemyTypes.FLY);

        /// <summary>The client's mirror of a melee enemy (LobbyObject.prefabEnemy1_CAC).</summary>
        public static GameObject CacMirror() => cacMirror ??= BuildMirror(Enemy.EnemyTypes.CAC);
        /// <summary>The client's mirror of a ranged enemy (LobbyObject.prefabEnemy2_DIST).</summary>
        public static GameObject DistMirror() => distMirror ??= BuildMirror(Enemy.EnemyTypes.DIST);
        /// <summary>The client's mirror of a flying enemy (LobbyObject.prefabEnemy3_FLY).</summary>
        public static GameObject FlyMirror() => flyMirror ??= BuildMirror(Enemy.EnemyTypes.FLY);

        // ---- Per type: (name, life, damage per melee hit, attack range, XP, agent speed, attack clip length, model height)

        struct Kind
        {
            public string name; public float life, damage, range, xp, speed, attackLength, modelY;
        }
        static Kind Of(Enemy.EnemyTypes type) => type switch
        {
            // Melee: two hits of 10 a swing, within 2 m.
            Enemy.EnemyTypes.CAC => new Kind { name = "Enemy_CAC", life = 100f, damage = 10f, range = 2f, xp = 50f, speed = 3.5f, attackLength = CacAttackLength, modelY = 0f },
            // Ranged: stops 10 m away (Enemy starts an attack below its range, and its line check reaches 15 m).
            Enemy.EnemyTypes.DIST => new Kind { name = "Enemy_DIST", life = 80f, damage = BulletDamage, range = 10f, xp = 60f, speed = 3f, attackLength = DistAttackLength, modelY = 0f },
            // Flying: hovers 1.5 m up, fires from 8 m.
            _ => new Kind { name = "Enemy_FLY", life = 60f, damage = BulletDamage, range = 8f, xp = 70f, speed = 4.5f, attackLength = FlyAttackLength, modelY = 1.5f },
        };

        static GameObject BuildEnemy(Enemy.EnemyTypes type)
        {
            var kind = Of(type);
            var root = GameObject.CreateAsset(kind.name);
            root.tag = "Enemy";

            var enemy = root.AddComponent<Enemy>();
            var agent = root.AddComponent<NavMeshAgent>();
            agent.speed = kind.speed;
            agent.acceleration = 8f;
            agent.angularSpeed = 360f;
            // Above zero: the agent keeps its path on arrival, so a roam ends (remainingDistance < 0.5) in LOOK_AROUND.
            agent.stoppingDistance = 0.3f;
            agent.height = 2f;
            var body = root.AddComponent<Rigidbody>();
            body.useGravity = false;
            body.linearDamping = 8f; // the knockback fades in a fraction of a second
            body.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionY;
            var presence = root.AddComponent<CapsuleCollider>();
            presence.isTrigger = true;
            presence.center = new Vector3(0, kind.modelY + 1f, 0);

            var (animator, modelRenderer, weaponRenderer) = Model(root.transform, kind);
            Lengths(animator, kind);
            root.AddComponent<ExplosionModuleProvider>();
            var popUpGenerator = Canvas(root.transform, kind);

            // Hitboxes: a body and a head, solid (the server's shot ignores triggers), above the root's pivot at the feet.
            var bodyBox = Part("Hitbox_Body", root.transform).AddComponent<BoxCollider>();
            bodyBox.size = type == Enemy.EnemyTypes.FLY ? new Vector3(1f, 0.8f, 1f) : new Vector3(0.8f, 1.6f, 0.8f);
            bodyBox.center = new Vector3(0, type == Enemy.EnemyTypes.FLY ? kind.modelY : 0.8f, 0);
            bodyBox.gameObject.AddComponent<Hitbox>();
            var head = Part("Hitbox_Head", root.transform).AddComponent<SphereCollider>();
            head.radius = 0.25f;
            head.center = new Vector3(0, type == Enemy.EnemyTypes.FLY ? kind.modelY + 0.6f : 1.85f, 0);
            head.gameObject.AddComponent<Hitbox>();

            Set(enemy, "type", type);
            Set(enemy, "maxLife", kind.life);
            Set(enemy, "damages", kind.damage);
            Set(enemy, "attackRange", kind.range);
            Set(enemy, "expPointsAmount", kind.xp);
            Set(enemy, "roamingRange", 10f);
            Set(enemy, "detectionInterval", 0.6f);
            Set(enemy, "animator", animator);
            Set(enemy, "modelRenderer", modelRenderer);
            Set(enemy, "weaponRenderer", weaponRenderer);
            Set(enemy, "popUpGenerator", popUpGenerator);
            Set(enemy, "runAnimationName", Run);
            Set(enemy, "attackAnimationName", Attack);
            Set(enemy, "deathAnimationName", Death);

            // Weapons: Enemy.Start finds DIST's by their tags; FLY's is its serialized rightWeapon. The muzzles stand clear of
            // the hitboxes, so a bullet leaves its shooter.
            if (type == Enemy.EnemyTypes.DIST)
            {
                Weapon("Weapon_Right", "Right_Weapon", root.transform, new Vector3(0.65f, 1.2f, 0.2f));
                Weapon("Weapon_Left", "Left_Weapon", root.transform, new Vector3(-0.65f, 1.2f, 0.2f));
            }
            else if (type == Enemy.EnemyTypes.FLY)
                Set(enemy, "rightWeapon", Weapon("Weapon", "Right_Weapon", root.transform, new Vector3(0f, kind.modelY - 0.3f, 0.65f)));
            return root;
        }

        static GameObject BuildMirror(Enemy.EnemyTypes type)
        {
            var kind = Of(type);
            var root = GameObject.CreateAsset(kind.name + "_Mirror");
            root.tag = "Enemy";
            var mirror = root.AddComponent<Enemy_Object>();
            // The collider that the local weapon's ray hits (solid: the ray ignores triggers); PlayDieEffect turns it off.
            var box = root.AddComponent<BoxCollider>();
            box.size = type == Enemy.EnemyTypes.FLY ? new Vector3(1f, 1.2f, 1f) : new Vector3(0.8f, 2f, 0.8f);
            box.center = new Vector3(0, type == Enemy.EnemyTypes.FLY ? kind.modelY + 0.2f : 1f, 0);

            var (animator, modelRenderer, weaponRenderer) = Model(root.transform, kind);
            Lengths(animator, kind);
            root.AddComponent<ExplosionModuleProvider>();
            var popUpGenerator = Canvas(root.transform, kind);
            Set(mirror, "animator", animator);
            Set(mirror, "modelRenderer", modelRenderer);
            Set(mirror, "weaponRenderer", weaponRenderer);
            Set(mirror, "popUpGenerator", popUpGenerator);
            return root;
        }

        /// <summary>"Model": the animated body (Animator, skinned mesh) and the weapon mesh (recoloured and damaged with it).</summary>
        static (Animator, SkinnedMeshRenderer, SkinnedMeshRenderer) Model(Transform root, Kind kind)
        {
            var model = Part("Model", root);
            model.transform.localPosition = new Vector3(0, kind.modelY, 0);
            var animator = model.AddComponent<Animator>();
            var skin = model.AddComponent<SkinnedMeshRenderer>();
            skin.material = new Material((Shader)null) { name = kind.name + "_Skin" };
            var weapon = Part("Weapon_Mesh", model.transform).AddComponent<SkinnedMeshRenderer>();
            weapon.material = new Material((Shader)null) { name = kind.name + "_Weapon" };
            return (animator, skin, weapon);
        }

        /// <summary>The animator clips' lengths, as its animator controller holds them (instances copy them).</summary>
        static void Lengths(Animator animator, Kind kind)
        {
            animator.SetStateLength(Run, 1f);
            animator.SetStateLength(Attack, kind.attackLength);
            animator.SetStateLength(Death, DeathLength);
        }

        /// <summary>"Canvas" above the head: the health bar (the child tagged Enemy_Health_Bar that Enemy and Enemy_Object fill)
        /// and "DamagePopUp" (the FLY buff moves it by that name) with the generator of the damage numbers.</summary>
        static DamagePopUpGenerator Canvas(Transform root, Kind kind)
        {
            var canvasObject = Part("Canvas", root, true);
            canvasObject.transform.localPosition = new Vector3(0, kind.modelY + 2.3f, 0);
            canvasObject.transform.localScale = Vector3.one * 0.01f;
            canvasObject.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            ((RectTransform)canvasObject.transform).sizeDelta = new Vector2(100, 12);
            var background = Image("HealthBarBG", canvasObject.transform);
            background.color = new Color(0, 0, 0, 0.6f);
            var bar = Part("HealthBar", canvasObject.transform, true);
            bar.tag = "Enemy_Health_Bar";
            var fill = bar.AddComponent<Image>();
            fill.type = UnityEngine.UI.Image.Type.Filled;
            fill.fillMethod = UnityEngine.UI.Image.FillMethod.Horizontal;
            fill.fillAmount = 1f;
            var popUpObject = Part("DamagePopUp", canvasObject.transform, true);
            var generator = popUpObject.AddComponent<DamagePopUpGenerator>();
            Set(generator, "textPrefab", PopUp());
            return generator;
        }

        /// <summary>An Enemy_Weapon (tagged for Enemy.Start) with its muzzle half a metre ahead, firing Bullet().</summary>
        static Enemy_Weapon Weapon(string name, string tag, Transform root, Vector3 position)
        {
            var go = Part(name, root);
            go.tag = tag;
            go.transform.localPosition = position;
            var weapon = go.AddComponent<Enemy_Weapon>();
            var muzzle = Part("Muzzle", go.transform);
            muzzle.transform.localPosition = new Vector3(0, 0, 0.5f);
            Set(weapon, "shootPosition", muzzle.transform);
            Set(weapon, "bulletPrefab", Bullet());
            return weapon;
        }

        /// <summary>Enemy_Bullet: a small trigger on a kinematic body (so walls, which have no body, still stop it).</summary>
        static GameObject Bullet()
        {
            if (bullet != null) return bullet;
            bullet = GameObject.CreateAsset("Enemy_Bullet");
            var script = bullet.AddComponent<Enemy_Bullet>();
            Set(script, "speed", BulletSpeed);
            Set(script, "damage", BulletDamage);
            var sphere = bullet.AddComponent<SphereCollider>();
            sphere.isTrigger = true;
            sphere.radius = 0.15f;
            var body = bullet.AddComponent<Rigidbody>();
            body.isKinematic = true;
            body.useGravity = false;
            bullet.AddComponent<MeshRenderer>().material = new Material((Shader)null) { name = "Enemy_Bullet" };
            return bullet;
        }

        /// <summary>A damage number: DamagePopUpAnimation on the root (fades, grows and rises for 0.8 s), its text below.</summary>
        static GameObject PopUp()
        {
            if (popUp != null) return popUp;
            popUp = GameObject.CreateAsset("DamagePopUpText");
            popUp.AddComponent<RectTransform>();
            var animation = popUp.AddComponent<DamagePopUpAnimation>();
            Set(animation, "opacityCurve", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.5f, 1f), new Keyframe(0.8f, 0f)));
            Set(animation, "scaleCurve", new AnimationCurve(new Keyframe(0f, 0.5f), new Keyframe(0.15f, 1.2f), new Keyframe(0.8f, 1f)));
            Set(animation, "heightCurve", AnimationCurve.Linear(0f, 0f, 0.8f, 0.6f));
            var text = Text("DamageText", popUp.transform);
            Set(text, "m_fontSize", 24f);
            return popUp;
        }

        /// <summary>
        /// The explosion that Enemy and Enemy_Object find by name and clone at a death (Dying_Explosion_Effect): a sphere whose
        /// material's radius grows (entityRenderer), particles with a trail material (the team colour recolours both), and the
        /// paint decal left on the ground (it removes itself, as impact decals do).
        /// </summary>
        public static GameObject ExplosionModule()
        {
            if (explosion != null) return explosion;
            explosion = GameObject.CreateAsset(ExplosionModuleName);
            var effect = explosion.AddComponent<Dying_Explosion_Effect>();
            var sphere = Part("Sphere", explosion.transform).AddComponent<MeshRenderer>();
            sphere.material = new Material((Shader)null) { name = "Explosion" };
            var particlesObject = Part("Particles", explosion.transform);
            var particles = particlesObject.AddComponent<ParticleSystem>();
            var particlesRenderer = particlesObject.AddComponent<ParticleSystemRenderer>();
            particlesRenderer.material = new Material((Shader)null) { name = "ExplosionParticles" };
            particlesRenderer.trailMaterial = new Material((Shader)null) { name = "ExplosionTrails" };
            Set(effect, "entityRenderer", sphere);
            Set(effect, "particle", particles);
            Set(effect, "decalPrefab", ExplosionDecal());
            Set(effect, "exploMaxRadius", 15f);
            return explosion;
        }

        static GameObject ExplosionDecal()
        {
            if (explosionDecal != null) return explosionDecal;
            explosionDecal = GameObject.CreateAsset("ExplosionDecal");
            var material = new Material((Shader)null) { name = "ExplosionPaint" };
            material.SetColor("_BaseColor", Color.white);
            explosionDecal.AddComponent<DecalProjector>().material = material;
            explosionDecal.AddComponent<ImpactDecalRandomizer>();
            return explosionDecal;
        }
    }

    /// <summary>
    /// The scene's "ExplosionModule", which the enemies look up by name in their Start: made from EnemyPrefabs.ExplosionModule()
    /// by the first enemy that wakes in a scene without one (the server's and the client's scenes do not declare it).
    /// </summary>
    public class ExplosionModuleProvider : MonoBehaviour
    {
        void Awake()
        {
            if (GameObject.Find(EnemyPrefabs.ExplosionModuleName) != null) return;
            var module = Instantiate(EnemyPrefabs.ExplosionModule(), new Vector3(0, -1000f, 0), Quaternion.identity);
            module.name = EnemyPrefabs.ExplosionModuleName;
        }
    }
}
