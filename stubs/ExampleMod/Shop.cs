// Stand-in for a third-party BepInEx mod with English texts, which ReppoModHU translates: a shop
// with one of each kind of text that the rules file can name.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BepInEx;
using BepInEx.Configuration;

namespace ExampleMod
{
    [BepInPlugin("example.shop", "ExampleMod", "1.0.0")]
    public class Shop : BaseUnityPlugin
    {
        public static string Title = "Item shop";
        public static string[] Categories = { "Weapons", "Upgrades" };
        public static List<string> Tips = new List<string> { "Sell what you cannot carry" };
        public static IList<string> Ranks = new ReadOnlyCollection<string>(new[] { "Rookie" });

        public ConfigEntry<string> SellKey;
        public string Cart;

        private void Awake()
        {
            SellKey = Config.Bind("Keys", "Sell", "F", "Key that sells the held item.");
        }

        public string SellButton()
        {
            return "Sell";
        }

        public string Greeting()
        {
            return "Welcome!\nRate: 1 gold = 10 silver";
        }

        public string ItemName()
        {
            return "  Old lantern";
        }

        public string Bought(string item)
        {
            return "Bought: " + item;
        }

        public void AddToCart(string item, int count)
        {
            Cart = count + " x " + item;
        }
    }
}
