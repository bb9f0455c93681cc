using QuateVia.avatar;
using QuateVia.avatar.items;
using QuateVia.levelselector.map;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static QuateVia.Tests.GameRun;
using static QuateVia.Tests.SceneObjects;

namespace QuateVia.Tests
{
    // What the shop's scene (ShopModule) holds: the shelf of shop cards with the avatar walking along it, the selected
    // card panel with its buy button, the inventory panel with its activator, the HUD buttons, and the shop module on
    // the GameController. The prefabs the scene points at (a shop card, an inventory cell) lie under an inactive holder.
    class ShopScene
    {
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
            WhenSceneLoads(SceneName.ShopModule.ToString(), loaded => scene.Build());
            new GameObject("ShopPawn").AddComponent<MapShopPawn>().shopInventoryPrefab = shopInventory;
            Object.FindObjectOfType<MapShopPawn>().Activate();
            RunUntil(() => scene.shelf != null && scene.shelf.currentCards != null && scene.shelf.currentCards.Count > 0, 20);
            return scene;
        }

        // A shop's inventory prefab (an asset: it outlives the scene that points at it): the card categories it sells.
        public static ShopInventory Inventory(string name, CardCategory categories)
        {
            GameObject holder = new GameObject("ShopInventories");
            holder.SetActive(false);
            Object.DontDestroyOnLoad(holder);
            ShopInventory inventory = Child(holder, name).AddComponent<ShopInventory>();
            inventory.categories = categories;
            return inventory;
        }

        static GameObject Button(string name, Transform parent = null)
        {
            return SceneObject<Button>(name, b => b.gameObject.AddComponent<Image>(), parent).gameObject;
        }

        void Build()
        {
            Camera camera = MainCamera();
            camera.orthographic = false;
            GameObject prefabs = new GameObject("Prefabs", typeof(RectTransform));
            prefabs.SetActive(false);

            GameObject cardObject = Child(prefabs, "ShopCard");
            ShopCard card = cardObject.AddComponent<ShopCard>();
            cardObject.AddComponent<Button>();
            Serialized(card, "itemIcon", Add<Image>(cardObject, "Icon"));
            Serialized(card, "soldOutTag", Child(cardObject, "SoldOut"));
            Serialized(card, "lockedImage", Child(cardObject, "Locked"));
            Image tagImage = Add<Image>(cardObject, "PriceTag");
            Serialized(card, "priceTagImage", tagImage);
            PriceTag priceTag = tagImage.gameObject.AddComponent<PriceTag>();
            priceTag.gold = Add<TextMeshProUGUI>(tagImage.gameObject, "Gold");
            priceTag.silver = Add<TextMeshProUGUI>(tagImage.gameObject, "Silver");
            priceTag.goldCoin = Child(tagImage.gameObject, "GoldCoin");
            Serialized(card, "priceTag", priceTag);
            Serialized(card, "colorableTag", Add<Image>(cardObject, "Colorable"));

            GameObject cellObject = Child(prefabs, "InventoryCell");
            cellObject.AddComponent<Image>();
            cellObject.AddComponent<Button>();
            InventoryItem cell = cellObject.AddComponent<InventoryItem>();
            GameObject count = Child(cellObject, "Count");
            Serialized(cell, "cardCountObj", count);
            Serialized(cell, "cardCountText", Add<TextMeshProUGUI>(count, "Text"));
            Serialized(cell, "cardEquippedObj", Child(cellObject, "Equipped"));
            Serialized(cell, "cardPicture", Add<Image>(cellObject, "Picture"));
            Serialized(cell, "colorableTag", Add<Image>(cellObject, "Colorable"));
            Serialized(cell, "cardBackground", cellObject.GetComponent<Image>());

            ScrollRect scroll = SceneObject<ScrollRect>("ShelfScroll");
            scroll.content = SceneObject<RectTransform>("Shelf", null, scroll.transform);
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
            scrollButtons.avatarSync = sync;
            shelf = SceneObject<ShopContents>("ShopCards", c =>
            {
                c.gameObject.AddComponent<GridLayoutGroup>();
                c.gameObject.AddComponent<ContentSizeFitter>();
                Serialized(c, "m_cardPrefab", card);
                c.avatarSync = sync;
            }, scroll.content);
            selector = SceneObject<ShowCardSelector>("CardSelector", s =>
            {
                Animation animation = s.GetComponent<Animation>();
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

            GameObject module = new GameObject("ShopModuleView");
            inventory = SceneObject<InventoryHandler>("Inventory", i =>
            {
                InventoryContents contents = SceneObject<InventoryContents>("Contents", c => c.itemPrefab = cellObject, i.transform);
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
            Child(inventoryButton, "Highlight");
            Child(avatarButton, "Highlight");
            avatarButton.transform.position = new Vector3(-500f, 300f, 0f);
            inventoryButton.GetComponent<Button>().onClick.AddListener(() => activator.OpenInventory("Cards"));
            buttons = SceneObject<AvatarButtonManager>("HUD", m =>
            {
                m.exitButton = exit;
                m.menuButton = menu;
                m.InventoryActivatorNew = activator;
                m.avatarColorsButton = SceneObject<Toggle>("AvatarColorsButton").gameObject;
            });
            inventory.buttonManager = buttons;
            shop = SceneObject<ShopScreen>("ShopScreen", s =>
            {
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
            return shelf.currentCards.Find(c => c.name == name);
        }
    }
}
