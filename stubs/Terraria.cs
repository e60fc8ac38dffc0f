// Stand-in for the game Terraria: only what ControllerTerraria reads and writes.
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Terraria
{
    public class Player
    {
        public int selectedItem;
        public bool controlUseItem;
    }

    public class Main : Game
    {
        public static Player[] player = { new Player() };
        public static int myPlayer;
        public static bool playerInventory;
        public static bool gameMenu;
        public static int netMode;
        public static MouseState mouseState;
        public static KeyboardState keyState;
        public static int screenWidth = 800;
        public static int screenHeight = 600;
        public static Vector2 screenPosition;
        public static SpriteFont fontMouseText;
        public static string cUp = "W";
        public static string cLeft = "A";
        public static string cDown = "S";
        public static string cRight = "D";
        public static string cJump = "Space";
        public static string cHeal = "H";
        public static string cInv = "Escape";

        public Main() {
            new GraphicsDeviceManager(this) {PreferredBackBufferWidth = screenWidth, PreferredBackBufferHeight = screenHeight};
        }

        // Terraria's font art can't be had: a blank placeholder with a filled block for each printable ASCII character.
        protected override void LoadContent() {
            var block = new Rectangle(0, 0, 6, 10);
            var texture = new Texture2D(GraphicsDevice, block.Width, block.Height);
            texture.SetData(Enumerable.Repeat(Color.White, block.Width * block.Height).ToArray());
            var characters = Enumerable.Range(32, 95).Select(c => (char) c).ToList();
            fontMouseText = new SpriteFont(texture, characters.Select(c => block).ToList(), characters.Select(c => block).ToList(),
                characters, 12, 1, characters.Select(c => new Vector3(0, block.Width, 0)).ToList(), '?');
        }

        /// <summary>
        /// Only reads the mouse and keyboard into the static fields, unlike Terraria's Update,
        /// which also runs the world and player logic.
        /// </summary>
        protected override void Update(GameTime gameTime) {
            mouseState = Mouse.GetState();
            keyState = Keyboard.GetState();
            base.Update(gameTime);
        }

        /// <summary>
        /// Draws only a black screen, where Terraria's Draw draws the world and interface.
        /// </summary>
        protected override void Draw(GameTime gameTime) {
            GraphicsDevice.Clear(Color.Black);
            base.Draw(gameTime);
        }
    }
}
