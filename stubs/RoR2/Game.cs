// Stand-in for Risk of Rain 2 (RoR2, RoR2.Skills): bodies, skills, the camera rig and the local user.
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using UnityEngine;

namespace RoR2
{
    public enum BodyIndex { None = -1 }

    public static class BodyCatalog
    {
        private static readonly List<GameObject> BodyPrefabs = new List<GameObject>();

        /// <summary>The stand-in's own: the game's content registers each body prefab here.</summary>
        public static void Register(GameObject bodyPrefab)
        {
            bodyPrefab.GetComponent<CharacterBody>().bodyIndex = (BodyIndex)BodyPrefabs.Count;
            BodyPrefabs.Add(bodyPrefab);
        }

        public static BodyIndex FindBodyIndex(string bodyName)
            => (BodyIndex)BodyPrefabs.FindIndex(prefab => prefab.name == bodyName);

        public static GameObject FindBodyPrefab(string bodyName) => BodyPrefabs.FirstOrDefault(prefab => prefab.name == bodyName);
    }

    public class CharacterBody : MonoBehaviour
    {
        public BodyIndex bodyIndex = BodyIndex.None;
        public string displayName;
        public bool isSprinting;
        public bool useSprintCrosshair = true;
        public GameObject sprintCrosshairPrefabOverride;
        public GameObject defaultCrosshairPrefab;
        /// <summary>The stand-in's own: a crosshair a skill lends the body while it is in use.</summary>
        public GameObject lentCrosshairPrefab;
        public float attackSpeed = 1f;
        public float spreadBloomAngle;
        public AnimationCurve spreadBloomCurve;
        public float spreadBloomDecayTime;
        public bool spreadBloomDecayWithAttackSpeed;

        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();

        public string GetDisplayName() => displayName;
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health = 100f;

        public bool alive => health > 0f;
    }

    public class ChefController : MonoBehaviour
    {
        public bool rolyPolyStarted;
    }

    public enum SkillSlot { None = -1, Primary, Secondary, Utility, Special }

    public class SkillLocator : MonoBehaviour
    {
        public GenericSkill primary;
        public GenericSkill secondary;
        public GenericSkill utility;
        public GenericSkill special;

        public GenericSkill GetSkill(SkillSlot slot) => slot switch
        {
            SkillSlot.Primary => primary,
            SkillSlot.Secondary => secondary,
            SkillSlot.Utility => utility,
            SkillSlot.Special => special,
            _ => null,
        };
    }

    public class GenericSkill : MonoBehaviour
    {
        public string skillName;
        public Skills.SkillDef skillDef;
        public int stock;
        public int maxStock = 1;
        public float cooldownRemaining;
        public float finalRechargeInterval = 1f;
    }

    public class LocalUser
    {
        public GameObject cachedBodyObject;
    }

    public class CameraRigController : MonoBehaviour
    {
        public bool hasOverride;
        public LocalUser localUserViewer;
        public CharacterBody targetBody;
        public Camera sceneCam;
    }

    public static class LegacyResourcesAPI
    {
        private static readonly Dictionary<string, Object> Resources = new Dictionary<string, Object>();

        /// <summary>The stand-in's own: the game's content registers its legacy resources here.</summary>
        public static void Register(string path, Object asset) => Resources[path] = asset;

        public static T Load<T>(string path) where T : Object => Resources.TryGetValue(path, out Object asset) ? asset as T : null;
    }
}

namespace RoR2.Skills
{
    /// <summary>
    /// In this stub SkillDef derives from Object directly and is made with new, while in the game
    /// it is a ScriptableObject.
    /// </summary>
    public class SkillDef : Object
    {
        public string skillName;
        public SerializableEntityStateType activationState;
    }

    public class ToolbotWeaponSkillDef : SkillDef
    {
        public GameObject crosshairPrefab;
    }
}
