// Stand-in for Risk of Rain 2 (RoR2.UI): the HUD, its crosshair manager and the crosshair prefabs' components.
using System;
using TMPro;
using UnityEngine;

namespace RoR2.UI
{
    /// <summary>The HUD's Awake runs through the hooks on On.RoR2.UI.HUD.Awake, then its own.</summary>
    public class HUD : MonoBehaviour
    {
        /// <summary>
        /// The HUD's Awake, sprint-first crosshair pick and stock display toggling are simplified
        /// here and may differ from the game's.
        /// </summary>
        private const float ReferenceWidth = 1920f;
        private const float ReferenceHeight = 1080f;

        private void Awake() => On.RoR2.UI.HUD.RunAwake(this, self => self.OwnAwake());

        private void OwnAwake()
        {
            var canvas = gameObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            Update();
            var container = new GameObject("CrosshairExtras", typeof(RectTransform)).transform;
            container.SetParent(transform, false);
            gameObject.AddComponent<CrosshairManager>().container = (RectTransform)container;
        }

        // The canvas scales with the screen from the 1920x1080 reference.
        private void Update()
            => GetComponent<Canvas>().scaleFactor = Mathf.Min(Screen.width / ReferenceWidth, Screen.height / ReferenceHeight);
    }

    public class CrosshairManager : MonoBehaviour
    {
        public delegate void PickCrosshairDelegate(CrosshairManager crosshairManager, ref GameObject crosshairPrefab);

        private const string SprintCrosshairPath = "Prefabs/Crosshair/SprintingCrosshair";

        public CameraRigController cameraRigController;
        public RectTransform container;
        private GameObject _shownPrefab;

        public event PickCrosshairDelegate pickCrosshairGlobal;

        /// <summary>The stand-in's own: the crosshair instance the HUD shows.</summary>
        public GameObject crosshairInstance { get; private set; }

        private void Update()
        {
            CharacterBody body = cameraRigController ? cameraRigController.targetBody : null;
            GameObject prefab = body ? Pick(body) : null;
            pickCrosshairGlobal?.Invoke(this, ref prefab);
            if (prefab == _shownPrefab)
                return;
            if (crosshairInstance)
                Destroy(crosshairInstance);
            _shownPrefab = prefab;
            crosshairInstance = prefab ? Instantiate(prefab, container) : null;
            if (crosshairInstance && crosshairInstance.TryGetComponent(out HudElement element))
                element.targetCharacterBody = body;
        }

        // Sprinting first, then a crosshair a skill lends, then the body's own.
        private static GameObject Pick(CharacterBody body)
        {
            if (body.isSprinting && body.useSprintCrosshair)
                return body.sprintCrosshairPrefabOverride ? body.sprintCrosshairPrefabOverride : LegacyResourcesAPI.Load<GameObject>(SprintCrosshairPath);
            if (body.lentCrosshairPrefab)
                return body.lentCrosshairPrefab;
            GenericSkill primary = body.skillLocator ? body.skillLocator.primary : null;
            if (primary && primary.skillDef is Skills.ToolbotWeaponSkillDef weapon && weapon.crosshairPrefab)
                return weapon.crosshairPrefab;
            return body.defaultCrosshairPrefab;
        }
    }

    public class HudElement : MonoBehaviour
    {
        public CharacterBody targetCharacterBody;
    }

    /// <summary>Shows each stock display's target while the body's skill stock reaches its minimum.</summary>
    public class CrosshairController : MonoBehaviour
    {
        [Serializable]
        public struct SpritePosition
        {
            public RectTransform target;
        }

        [Serializable]
        public struct SkillStockSpriteDisplay
        {
            public GameObject target;
            public SkillSlot skillSlot;
            public int minimumStockCountToBeValid;
        }

        public SpritePosition[] spriteSpreadPositions = Array.Empty<SpritePosition>();
        public SkillStockSpriteDisplay[] skillStockSpriteDisplays = Array.Empty<SkillStockSpriteDisplay>();
        public UnityEngine.UI.RawImage[] remapSprites = Array.Empty<UnityEngine.UI.RawImage>();
        public float maxSpreadAngle;

        /// <summary>
        /// Only the stock displays are driven here. In this stub, spriteSpreadPositions,
        /// remapSprites and maxSpreadAngle are never read. The game's CrosshairController moves its
        /// spread sprites with the body's spread.
        /// </summary>
        private void Update()
        {
            HudElement element = GetComponent<HudElement>();
            SkillLocator skills = element && element.targetCharacterBody ? element.targetCharacterBody.skillLocator : null;
            foreach (SkillStockSpriteDisplay display in skillStockSpriteDisplays)
            {
                GenericSkill skill = skills ? skills.GetSkill(display.skillSlot) : null;
                if (display.target)
                    display.target.SetActive(skill && skill.stock >= display.minimumStockCountToBeValid);
            }
        }
    }

    public class HGTextMeshProUGUI : TextMeshProUGUI { }
}
