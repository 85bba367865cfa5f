/*
 * Builds in code the Factory asset registered as resource "ObjectsFactory". It holds placeholder
 * prefabs for the two player kinds, five tanks with weapon slots, one weapon per static-db weapon
 * record and one bullet effect per bullet record. It also holds four interactors, shield and hit
 * effects, emoji tags and a weapon pickup. Everything is created inside a single Engine.Assets()
 * scope. Weapons and bullets are stored at the index of their record id, so those ids must run
 * from 0 to Count-1. Each helper creates a GameObject, adds its component and hangs named children
 * from Child under it, while BuildEffect also serves weapons and interactors.
 */
using Core.Weapon;
using LevelObjects;
using UnityEngine;
using Utils;

namespace Assets.Resources
{
    /// <summary>
    /// Ассет Resources/ObjectsFactory: фабрика с префабами-заглушками (без моделей и текстур),
    /// собранными в коде: игроки, танки со слотами оружия, оружие, пули, интеракторы, эффекты.
    /// </summary>
    public static class ObjectsFactory
    {
        /// <summary>
        /// Tank prefabs are named Tank0 to Tank4.
        /// </summary>
        const int TanksCount = 5;

        [ResourceAsset("ObjectsFactory")]
        public static Object Build()
        {
            using (Engine.Assets())
            {
                var factory = ScriptableObject.CreateInstance<Factory>();
                factory.name = "ObjectsFactory";
                // Game.CreateItem asks the factory for these two names: "Player" for the local
                // item and "ForeignPlayer" for others.
                factory.m_arObjects = new[]
                {
                    new ObjectInfo { m_strName = "Player", m_prefab = BuildPlayer<Player>("Player").transform },
                    new ObjectInfo { m_strName = "ForeignPlayer", m_prefab = BuildPlayer<ForeignPlayer>("ForeignPlayer").transform },
                };

                factory.m_tanks = new TankView[TanksCount];
                for (int i = 0; i < TanksCount; ++i)
                    factory.m_tanks[i] = BuildTank("Tank" + i);

                factory.m_weapons = new WeaponController[StaticDb.Instance.weapon.Count];
                foreach (var record in StaticDb.Instance.weapon.Values)
                    factory.m_weapons[record.id.Value] = BuildWeapon(record);
                // One sprite slot per weapon; the slots are left empty here.
                factory.m_weaponSprites = new Sprite[factory.m_weapons.Length];

                factory.m_bullets = new Transform[StaticDb.Instance.bullet.Count];
                foreach (var record in StaticDb.Instance.bullet.Values)
                    factory.m_bullets[record.id.Value] = BuildEffect("Bullet" + record.id.Value, record.life_time.Value);

                factory.m_interactors = new InteractorView[]
                {
                    BuildInteractor<ShieldInteractorView>("Shield"),
                    BuildInteractor<InteractorJump>("Jump"),
                    BuildInteractor<InteractorModuleMoveSpeed>("MoveSpeed"),
                    BuildInteractor<InteractorModuleRepair>("Repair"),
                };

                factory.m_respShieldEffect = BuildEffect("RespShield", 5.0f);
                factory.m_hitEffectBody = BuildEffect("HitBody", 2.0f);
                factory.m_hitEffectHead = BuildEffect("HitHead", 2.0f);
                // Emoji carry only their text tags.
                factory.m_emoji = new[] { new EmojiInfo { m_tag = ":)" }, new EmojiInfo { m_tag = ":(" }, new EmojiInfo { m_tag = ":D" } };

                var pickUp = new GameObject("WeaponInLevel");
                // The pickup collider is a trigger, so it reports overlaps without blocking
                // movement.
                pickUp.AddComponent<BoxCollider>().isTrigger = true;
                factory.m_weaponInLevelView = pickUp.AddComponent<LevelObjects.Weapon>();
                return factory;
            }
        }

        /// <summary>
        /// The new child keeps its local transform because SetParent gets false. For Transform,
        /// GetComponent returns the transform every GameObject already has, so only other types are
        /// added.
        /// </summary>
        static T Child<T>(Transform parent, string strName) where T : Component
        {
            var go = new GameObject(strName);
            go.transform.SetParent(parent, false);
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        static T BuildPlayer<T>(string strName) where T : LevelObjects.ItemView
        {
            var go = new GameObject(strName);
            // Свой игрок не перекрывает свои же лучи и выстрелы.
            go.layer = typeof(T) == typeof(Player) ? 2 : 15;
            var controller = go.AddComponent<CharacterController>();
            controller.height = 2.0f;
            controller.radius = 1.5f;
            controller.center = new Vector3(0.0f, 1.0f, 0.0f);
            // The kinematic Rigidbody is moved by code rather than by the physics simulation.
            go.AddComponent<Rigidbody>().isKinematic = true;
            var view = go.AddComponent<T>();
            view.m_parachute = Child<Transform>(go.transform, "Parachute");
            // The parachute starts hidden.
            view.m_parachute.gameObject.SetActive(false);
            var foreign = view as ForeignPlayer;
            if (foreign != null)
                foreign.m_charController = controller;
            return view;
        }

        static TankView BuildTank(string strName)
        {
            var go = new GameObject(strName);
            var view = go.AddComponent<TankView>();
            view.m_animator = go.AddComponent<Animator>();
            view.m_body = Child<Transform>(go.transform, "Body");
            view.m_bodyRenderer = view.m_body.gameObject.AddComponent<SkinnedMeshRenderer>();
            view.m_bodyView = new[] { view.m_body };
            view.m_aimBones = new[] { Child<Transform>(go.transform, "Turret") };
            // One slot per ESlotType value: index i is cast to the slot type, so slot 0 is PISTOL
            // and slot 7 is AID3. Slots are named like "SlotPISTOL".
            view.m_weaponSlots = new WeaponSlot[8];
            for (int i = 0; i < view.m_weaponSlots.Length; ++i)
            {
                var slot = Child<WeaponSlot>(view.m_aimBones[0], "Slot" + (ESlotType)i);
                slot.m_type = (ESlotType)i;
                // Only PISTOL through AUTO2 (values 0 to 4) are marked visual; the three AID slots
                // are not.
                slot.m_visual = slot.m_type <= ESlotType.AUTO2;
                // Even indices sit at x -0.5 and odd indices at +0.5. For example, MELEE (1) goes
                // to +0.5.
                slot.transform.localPosition = new Vector3(i % 2 == 0 ? -0.5f : 0.5f, 1.5f, 0.5f);
                view.m_weaponSlots[i] = slot;
            }
            // A separate ActiveWeapon slot, typed AUTO1 and always visual, sits further forward at
            // z 1.
            view.m_activeWeapon = Child<WeaponSlot>(view.m_aimBones[0], "ActiveWeapon");
            view.m_activeWeapon.m_type = ESlotType.AUTO1;
            view.m_activeWeapon.m_visual = true;
            view.m_activeWeapon.transform.localPosition = new Vector3(0.0f, 1.5f, 1.0f);
            Child<ParticleSystem>(go.transform, "Dust");
            return view;
        }

        static WeaponController BuildWeapon(StaticData.weapon record)
        {
            var go = new GameObject("Weapon" + record.id.Value);
            var weapon = go.AddComponent<WeaponController>();
            var type = (MMO.DbProxy.StaticData.EWeaponType)record.weapon_type_id.Value;
            // Only the Ray weapon type fires by ray; every other type fires bullets.
            weapon.m_shootType = type == MMO.DbProxy.StaticData.EWeaponType.Ray ? EWeaponShootType.ByRay : EWeaponShootType.ByBullet;
            // The mask covers every layer except 2, the layer BuildPlayer gives the local Player,
            // so the local player's own weapons pass through it.
            weapon.m_mask = ~(1 << 2);
            // The animation item id is the record id plus one, so record 0 gets 1.
            weapon.m_animationItemId = record.id.Value + 1;

            var view = new GameObject("WeaponView" + record.id.Value).AddComponent<WeaponView>();
            // Ray weapons get the ROTATE animation, and bullet weapons get MOVE_BACK.
            view.m_animType = weapon.m_shootType == EWeaponShootType.ByRay ? EWeaponAnimationType.ROTATE : EWeaponAnimationType.MOVE_BACK;
            view.m_animationPower = 0.2f;
            view.m_animationTime = 0.1f;
            view.m_bulletSpawnPoint = Child<Transform>(view.transform, "BulletSpawnPoint");
            view.m_bulletSpawnPoint.localPosition = new Vector3(0.0f, 0.0f, 1.5f);
            view.m_animationElement = Child<Transform>(view.transform, "Barrel");
            Child<Transform>(view.m_animationElement, "Saw");
            weapon.m_viewPref = view;

            var effect = new GameObject("FireEffect" + record.id.Value).AddComponent<WeaponViewEffect>();
            var flash = Child<ParticleSystem>(effect.transform, "Flash");
            // Each shot emits a burst at time 0 of between 2 and 5 particles.
            flash.emission.SetBursts(new[] { new ParticleSystem.Burst(0.0f, 2, 5) });
            effect.m_particles = new[] { flash };
            effect.m_sound = Child<SoundLooper>(effect.transform, "Sound");
            effect.m_sound.m_audio = effect.m_sound.gameObject.AddComponent<AudioSource>();
            effect.m_sound.m_audio.clip = new AudioClip();
            effect.m_groundExplosion = BuildEffect("GroundExplosion", 2.0f);
            var bullet = StaticDb.Instance.bullet[record.bullet_id.Value];
            // Ray weapons get a beam line and a tracer whose start speed comes from the bullet
            // record's speed. Bullet weapons get empty line and tracer arrays plus a targeting
            // module prefab.
            if (weapon.m_shootType == EWeaponShootType.ByRay)
            {
                var beam = Child<LineRenderer>(effect.transform, "Beam");
                Child<Transform>(beam.transform, "BeamEnd");
                effect.m_lines = new[] { beam };
                var tracer = Child<ParticleSystem>(effect.transform, "Tracer");
                var main = tracer.main;
                main.startSpeed = bullet.speed.Value;
                effect.m_bullets = new[] { tracer };
            }
            else
            {
                effect.m_lines = new LineRenderer[0];
                effect.m_bullets = new ParticleSystem[0];
                weapon.m_targetingPref = new GameObject("Targeting").AddComponent<TargeringModule>();
            }
            weapon.m_fireEffect = effect;

            // A shoot-delay effect exists only for records with a positive shoot_delay; otherwise
            // the field stays unset.
            if (record.shoot_delay.Value > 0.0f)
                weapon.m_shootDelayEffectPref = new GameObject("ShootDelay").AddComponent<ParticleSystem>();
            return weapon;
        }

        static T BuildInteractor<T>(string strName) where T : InteractorView
        {
            var interactor = new GameObject(strName).AddComponent<T>();
            // Each interactor's effect is named after it, for example "ShieldEffect", and has a
            // lifetime of 3.
            interactor.m_effect = BuildEffect(strName + "Effect", 3.0f);
            return interactor;
        }

        static Transform BuildEffect(string strName, float fLifeTime)
        {
            var go = new GameObject(strName);
            // The pooled object gets the lifetime, and a Particles child gives the effect its
            // particle system.
            go.AddComponent<ObjectInPool>().m_lifeTime = fLifeTime;
            Child<ParticleSystem>(go.transform, "Particles");
            return go.transform;
        }
    }
}
