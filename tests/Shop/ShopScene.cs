/*
 * Builds the shop module's scene in code for the tests to drive. Open registers Build to run when
 * the ShopModule scene loads, has a map shop pawn open the shop, and waits until the shelf has
 * cards. Build creates each object with SceneObject, links them through their fields, sets fields
 * by name through Serialized, and adds the scroll listeners as persistent listeners. Objects that
 * point at each other are linked only after both exist, so the order of creation matters. Tests
 * then reach the parts through the public fields and find shelf cards by name with Card.
 */
using QuateVia.avatar;
using QuateVia.avatar.items;
using QuateVia.levelselector.map;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;
using static QuateVia.Tests.GameRun;
using static QuateVia.Tests.SceneObjects;

namespace QuateVia.Tests
{
    // What the shop's scene (ShopModule) holds: the shelf of shop cards (wider than its view, its scroll buttons wired to
    // scroll it) with the avatar walking along it, the selected card panel with its buy button, the inventory panel with
    // its activator, the HUD buttons, and the shop module on the GameController. The shop card and the inventory cell it points at are the shipped prefabs.
    class ShopScene
    {
        /// <summary>
        /// These fields stay null until Build has run on scene load, so they are only usable on the
        /// scene that Open returns.
        /// </summary>
        public ShopScreen shop;
        public ShowCardSelector selector;
        public ShopContents shelf;
        public InventoryHandler inventory;
        public InventoryActivator activator;
        public AvatarButtonManager buttons;

        // The map's shop pawn opens the shop with its inventory; the scene is built when it loads.
        public static ShopScene Open(ShopInventory shopInventory)
        {
            ShopScene scene = new ShopScene();
            // Registered before the pawn is activated, so Build runs as soon as the ShopModule
            // scene it opens has loaded.
            WhenSceneLoads(SceneName.ShopModule.ToString(), loaded => scene.Build());
            new GameObject("ShopPawn").AddComponent<MapShopPawn>().shopInventoryPrefab = shopInventory;
            // Activate is called on whatever MapShopPawn the search returns, which is the pawn
            // created on the previous line when it is the only one.
            Object.FindObjectOfType<MapShopPawn>().Activate();
            // The shelf fills its cards after Build, so the wait ends only when currentCards is
            // non-empty, with a limit of 20.
            RunUntil(() => scene.shelf != null && scene.shelf.currentCards != null && scene.shelf.currentCards.Count > 0, 20);
            return scene;
        }

        static GameObject Button(string name, Transform parent = null)
        {
            // Every HUD, scroll and buy button is made here with an Image on its object, and the
            // GameObject is returned so callers can toggle or parent it.
            return SceneObject<Button>(name, b => b.gameObject.AddComponent<Image>(), parent).gameObject;
        }

        void Build()
        {
            Camera camera = MainCamera();
            // This camera is handed to the avatar sync below as its perspective camera.
            camera.orthographic = false;
            // The view is 1000 wide and the shelf content 1500, so there are 500 units to scroll;
            // the scroll-button test relies on this.
            ScrollRect scroll = SceneObject<ScrollRect>("ShelfScroll", r => ((RectTransform)r.transform).sizeDelta = new Vector2(1000f, 300f));
            scroll.content = SceneObject<RectTransform>("Shelf", c => c.sizeDelta = new Vector2(1500f, 300f), scroll.transform); // as its layout sizes it
            AvatarAnimationAdjuster walker = SceneObject<AvatarAnimationAdjuster>("ShopAvatar", a => a.gameObject.AddComponent<Animator>());
            ShopButtonScroll scrollButtons = SceneObject<ShopButtonScroll>("ScrollButtons", b =>
            {
                b.scrollRect = scroll;
                b.leftButton = Button("Left");
                b.rightButton = Button("Right");
            });
            AvatarSyncWithScrollBar sync = SceneObject<AvatarSyncWithScrollBar>("AvatarSync", s =>
            {
                s.avatar = walker;
                s.targetTransform = new GameObject("Layout").transform;
                s.scrollRect = scroll;
                s.itemsPanel = scroll.content;
                s.scrollButtons = scrollButtons;
                s.perspectiveCamera = camera;
            });
            // The scroll buttons were built before the sync existed, so their back-reference is
            // set here.
            scrollButtons.avatarSync = sync;
            // Persistent listeners are stored on the event as Inspector-set ones are, so scrolling
            // the view moves the avatar through UpdatePosition.
            UnityEventTools.AddVoidPersistentListener(scroll.onValueChanged, sync.UpdatePosition);
            // The left button calls AutoScrollToPos with 1 and the right one with -1.
            UnityEventTools.AddIntPersistentListener(scrollButtons.leftButton.GetComponent<Button>().onClick, sync.AutoScrollToPos, 1);
            UnityEventTools.AddIntPersistentListener(scrollButtons.rightButton.GetComponent<Button>().onClick, sync.AutoScrollToPos, -1);
            shelf = SceneObject<ShopContents>("ShopCards", c =>
            {
                c.gameObject.AddComponent<GridLayoutGroup>();
                c.gameObject.AddComponent<ContentSizeFitter>();
                // The card prefab is the shipped shop/ShopCard resource, set into the private
                // field by name.
                Serialized(c, "m_cardPrefab", Resources.Load<ShopCard>("shop/ShopCard"));
                c.avatarSync = sync;
            }, scroll.content);
            selector = SceneObject<ShowCardSelector>("CardSelector", s =>
            {
                Animation animation = s.GetComponent<Animation>();
                // Each name gets an empty clip, added to the Animation and set into the field of
                // the lowercased name plus "Animation", e.g. "Buy" goes to buyAnimation.
                foreach (string clip in new[] { "Show", "Hide", "Buy" })
                {
                    animation.AddClip(new AnimationClip { name = clip }, clip);
                    Serialized(s, clip.ToLowerInvariant() + "Animation", animation.GetClip(clip));
                }
                Serialized(s, "picture", Add<Image>(s.gameObject, "Picture"));
                Serialized(s, "title", Add<TextMeshProUGUI>(s.gameObject, "Title"));
                Serialized(s, "description", Add<TextMeshProUGUI>(s.gameObject, "Description"));
                Serialized(s, "priceTag", Add<CoinCounterNew>(s.gameObject, "Price"));
                Serialized(s, "buyButton", Button("BuyButton", s.transform).GetComponent<Button>());
                s.shopCards = shelf;
            });

            // Handed to the activator as its module; tests expect it to be hidden while the
            // inventory is open and shown again after.
            GameObject module = new GameObject("ShopModuleView");
            inventory = SceneObject<InventoryHandler>("Inventory", i =>
            {
                // Each inventory cell is made from the shipped shop/InventoryItem prefab.
                InventoryContents contents = SceneObject<InventoryContents>("Contents", c => c.itemPrefab = Resources.Load<GameObject>("shop/InventoryItem"), i.transform);
                Serialized(i, "inventoryContents", contents);
                Serialized(i, "inventoryContentsScrollbar", SceneObject<Scrollbar>("Scrollbar", null, i.transform));
                i.infoPanelSwitcher = SceneObject<InventoryInfoPanelSwitcher>("InfoPanel", p =>
                {
                    p.cardRelated = Child(p.gameObject, "CardInfo");
                    p.avatarRelated = Child(p.gameObject, "AvatarInfo");
                    p.colorChooser = Child(p.gameObject, "ColorChooser");
                }, i.transform);
                i.selectedCard = SceneObject<InventoryCard>("SelectedCard", c =>
                {
                    Serialized(c, "cardBackground", c.gameObject.AddComponent<Image>());
                    Serialized(c, "cardPicture", Add<Image>(c.gameObject, "Picture"));
                    Serialized(c, "_useButton", Button("UseButton", c.transform));
                    c.header = Add<TextMeshProUGUI>(c.gameObject, "Header");
                    c.description = Add<TextMeshProUGUI>(c.gameObject, "Description");
                }, i.transform);
            }, null, false);
            activator = SceneObject<InventoryActivator>("InventoryActivator", a =>
            {
                a.inventory = inventory;
                a.module = module;
                a.exitButton = SceneObject<Button>("InventoryExit", b => b.gameObject.AddComponent<ExitInventoryNotifier>()).gameObject;
            });
            GameObject exit = Button("ExitButton"), menu = Button("MenuButton"), inventoryButton = Button("InventoryButton"), avatarButton = Button("AvatarButton");
            // Both buttons get a Highlight child, whose active state the inventory test reads.
            Child(inventoryButton, "Highlight");
            Child(avatarButton, "Highlight");
            // Placed away from the origin so that the colour-unlock effect has a distance to cover
            // when it flies to this button.
            avatarButton.transform.position = new Vector3(-500f, 300f, 0f);
            inventoryButton.GetComponent<Button>().onClick.AddListener(() => activator.OpenInventory("Cards"));
            buttons = SceneObject<AvatarButtonManager>("HUD", m =>
            {
                m.exitButton = exit;
                m.menuButton = menu;
                m.InventoryActivatorNew = activator;
                m.avatarColorsButton = SceneObject<Toggle>("AvatarColorsButton").gameObject;
            });
            // The inventory gets the HUD manager only now, since the manager is built after the
            // inventory.
            inventory.buttonManager = buttons;
            shop = SceneObject<ShopScreen>("ShopScreen", s =>
            {
                // The shop screen carries the GameController tag.
                s.tag = "GameController";
                s.gameObject.AddComponent<AudioSource>();
                s.exitButton = exit;
                s.menuButton = menu.GetComponent<Button>();
                s.inventoryButton = inventoryButton.GetComponent<Button>();
                s.avatarButton = avatarButton.GetComponent<Button>();
                s.cardSelector = selector;
                s.inventory = inventory;
                s.inventoryActivator = activator;
            });
        }

        public ShopCard Card(string name)
        {
            // List.Find returns null when no card has that name, which is how a test checks that a
            // card is not for sale.
            return shelf.currentCards.Find(c => c.name == name);
        }
    }
}
