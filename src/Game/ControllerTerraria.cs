/*
 * Adds gamepad control for player one to Terraria's Main game. Initialize stores the game instance
 * and hands the static GetState below, together with Keyboard.GetState, to
 * MethodUtil.ReplaceMethod. GetState merges held pad buttons into the keyboard state as the bound
 * key names, and through UpdateButtons it turns face, shoulder and trigger buttons into hotbar
 * selection and a pressed mouse. Each BeforeDraw turns stick angles into degrees and eight-way
 * sector indices, then moves the mouse cursor around the screen centre. Debug text gathers in a
 * static list that Draw shows when isDebug is set and then clears each frame.
 */
using System;
using SOLDANIX.RomTerraria.Interfaces;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NativeAssemblerInjection;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using System.Reflection;
using Terraria;

namespace SOLDANIX.Terraria
{
    [Export(typeof (IGameExtension))]
    public class ControllerGameExtension : IGameExtension
    {
        public float leftPadAngle;

        public float rightPadAngle;

        /// <summary>
        /// Read fresh from the first controller on every access, so separate reads within one
        /// method may see different states.
        /// </summary>
        public static GamePadState padState
        {
            get
            {
                return GamePad.GetState(PlayerIndex.One);
            }
        }
        
        public float leftRadians {
            get;
            set;
        }

        public float rightRadians {
            get;
            set;
        }

        public int leftStickIndex {
            get;
            set;
        }

        public int rightStickIndex {
            get;
            set;
        }

        public int leftStickDegrees {
            get;
            set;
        }

        public int rightStickDegrees {
            get;
            set;
        }

        /// <summary>
        /// Shared scratch vector rewritten each BeforeDraw: it holds the right stick's deflection,
        /// or the left stick's when the right one rests, before normalising.
        /// </summary>
        public static Vector2 padPosition = new Vector2();

        public Point stickPoint {
            get;
            set;
        }

        public Point lastStickPoint {
            get;
            set;
        }

        public int lastLeftStickIndex {
            get;
            set;
        }

        public Dictionary<Buttons, int> itemButtons {
            get;
            set;
        }

        /// <summary>
        /// Set only by Initialize; UpdateButtons, BeforeDraw and the SpriteBatch getter dereference
        /// it, so Initialize has to run before any of them.
        /// </summary>
        protected static Main Terraria {
            get;
            set;
        }

        /// <summary>
        /// Lines gathered from any method between frames; Draw renders them in debug mode and
        /// clears the list on every call, whether they were shown or not.
        /// </summary>
        private static List<string> debugList = new List<string>();
        internal static void debug(string text) {
            debugList.Add(text);
        }

        private SpriteBatch spriteBatch;
        /// <summary>
        /// Created on first use from the game's GraphicsDevice, so Terraria must already be set.
        /// </summary>
        private SpriteBatch SpriteBatch {
            get
            {
                if (spriteBatch == null)
                {
                    spriteBatch = new SpriteBatch(Terraria.GraphicsDevice);
                }

                return spriteBatch;
            }
        }

        public bool isDebug;

        /// <summary>
        /// Initialize finds this by reflection as a public static parameterless GetState, matching
        /// Keyboard.GetState, so changing its signature makes the lookup return null. Besides
        /// returning the merged keys, it also applies the item buttons as a side effect.
        /// </summary>
        public static KeyboardState GetState() {
            debug("GetStateExt Called");
            var keyboardState = Keyboard.GetState();
            keyboardState = UpdateKeys(keyboardState);
            UpdateButtons();
            return keyboardState;
        }

        /// <summary>
        /// A game that is not a Main leaves Terraria null through the as cast.
        /// </summary>
        public void Initialize(Game game) {
            Terraria = game as Main;

            var original = typeof (Keyboard).GetMethod("GetState", BindingFlags.Public | BindingFlags.Static, null,
                Type.EmptyTypes, null);
            var replacement = typeof (ControllerGameExtension).GetMethod("GetState", BindingFlags.Public | BindingFlags.Static, null,
                Type.EmptyTypes, null);

            MethodUtil.ReplaceMethod(replacement, original);

            debug("Keyboard State Replaced");
        }

        /// <summary>
        /// Built lazily on the first active, non-inventory call; each pair maps a pad button to a
        /// hotbar slot index.
        /// </summary>
        public static IEnumerable<KeyValuePair<Buttons, int>> ItemButtons { get; set; }
        private static void UpdateButtons() {
            // Nothing happens while the window is inactive or the inventory is open, so held
            // buttons neither change the slot nor press the mouse.
            if (Terraria.IsActive && !Main.playerInventory) {
                if (ItemButtons == null)
                {
                    var itemButtons = new Dictionary<Buttons, int>();
                    itemButtons.Add(Buttons.X, 0);
                    itemButtons.Add(Buttons.Y, 1);
                    itemButtons.Add(Buttons.B, 2);
                    itemButtons.Add(Buttons.LeftShoulder, 3);
                    itemButtons.Add(Buttons.RightShoulder, 4);
                    itemButtons.Add(Buttons.LeftTrigger, 5);
                    itemButtons.Add(Buttons.RightTrigger, 6);
                    ItemButtons = itemButtons;
                }
                // Every held button is handled; when several are held, the last one enumerated
                // decides selectedItem, while the mouse and use flag are set either way.
                foreach (var ib in ItemButtons)
                {
                    if (padState.IsButtonDown(ib.Key))
                    {
                        Main.player[Main.myPlayer].selectedItem = ib.Value;
                        var mouseState = Main.mouseState;
                        var rightButton = Main.mouseState.RightButton;
                        // X alone also holds the right mouse button; other buttons keep whatever
                        // right-button state the game had.
                        if (ib.Key == Buttons.X)
                        {
                            rightButton = ButtonState.Pressed;
                        }
                        // The game's mouse state is rebuilt with the left button pressed, keeping
                        // position, wheel and the remaining buttons.
                        Main.mouseState =
                            new MouseState(mouseState.X, mouseState.Y, mouseState.ScrollWheelValue, ButtonState.Pressed,
                                mouseState.MiddleButton,
                                rightButton, mouseState.XButton1, mouseState.XButton2);

                        Main.player[Main.myPlayer].controlUseItem = true;
                    }
                }
                
            }
        }

        public void LoadContent() {

        }

        public void BeforeUpdate(GameTime gameTime) {

        }

        public void Update(GameTime gameTime) {
        }

        public void Draw(GameTime gameTime) {
            // Text lines are spaced by 0.8 of the previous line's measured height, starting 300
            // pixels above the bottom of the screen.
            if (isDebug) {
                if (padState.IsConnected)
                {
                    SpriteBatch.Begin();
                    var color = new Color(200, 200, 200, 200);
                    var pos = new Vector2(100, Main.screenHeight - 300);
                    string text = "Debug";
                    SpriteBatch.DrawString(Main.fontMouseText, text, pos, color);
                    debug("LS/X: " + padState.ThumbSticks.Left.X);
                    debug("LS/Y: " + padState.ThumbSticks.Left.Y);
                    debug("RS/X: " + padState.ThumbSticks.Right.X);
                    debug("RS/Y: " + padState.ThumbSticks.Right.Y);
                    debug("CLS/I: " + leftStickIndex + " | D: " + leftStickDegrees + " | R:" + leftRadians);
                    debug("CRS/I: " + rightStickIndex + " | D: " + rightStickDegrees + " | R:" + rightRadians);
                    debug("POS: " + Main.screenPosition);
                    debug("M: " + Main.mouseState);
                    foreach (var debugText in debugList) {
                        pos.Y += Main.fontMouseText.MeasureString(text).Y * 0.8f;
                        text = debugText;
                        SpriteBatch.DrawString(Main.fontMouseText, text, pos, color);
                    }
                    SpriteBatch.End();
                }
            }
            // Clearing here, outside the debug test, keeps the list from growing when nothing is
            // drawn.
            debugList.Clear();
        }
        public void BeforeDraw(GameTime gameTime) {
            // Nothing is aimed on the menu or when netMode is 2.
            if (Main.gameMenu || Main.netMode == 2)
            {
                return;
            }
            if (padState.IsConnected && Terraria.IsActive)
            {
                // The circle is split into eight sectors of 45 degrees, offset by half a sector so
                // each one is centred on its direction. A stick pushed straight up gives atan2 of
                // pi/2, which is 90 degrees, and (90 + 22.5) / 45 = 2.5, so the index is 2.
                var baseSticks = 8;
                var stickSize = 360f / baseSticks;
                var stickThreshold = stickSize / 2;

                // Atan2 runs only on a deflected stick, so a released stick keeps its last angle
                // instead of snapping to 0.
                if (padState.ThumbSticks.Left.Y != 0 || padState.ThumbSticks.Left.X != 0)
                {
                    leftRadians = (float) Math.Atan2(padState.ThumbSticks.Left.Y, padState.ThumbSticks.Left.X);
                }
                leftStickDegrees = (int)(leftRadians * 180 / (float)Math.PI);
                // Atan2 returns values from -pi to pi; negative results are shifted, so straight
                // down, -90, becomes 270.
                if (leftStickDegrees < 0)
                {
                    leftStickDegrees += 360;
                }
                leftStickIndex = (int)((leftStickDegrees + stickThreshold) / stickSize);

                if (padState.ThumbSticks.Right.Y != 0 || padState.ThumbSticks.Right.X != 0)
                {
                    rightRadians = (float)Math.Atan2(padState.ThumbSticks.Right.Y, padState.ThumbSticks.Right.X);
                }
                rightStickDegrees = (int)(rightRadians * 180 / (float)Math.PI);
                if (rightStickDegrees < 0)
                {
                    rightStickDegrees += 360;
                }
                rightStickIndex = (int)((rightStickDegrees + stickThreshold) / stickSize);

                var sx = (int)Math.Floor(Main.screenWidth / 2f);
                var sy = (int)Math.Floor(Main.screenHeight / 2f);

                padPosition.X = padState.ThumbSticks.Right.X;
                padPosition.Y = padState.ThumbSticks.Right.Y;

                // The right stick aims; the left stick aims only while the right one rests.
                if (padPosition.X == 0 && padPosition.Y == 0)
                {
                    padPosition.X = padState.ThumbSticks.Left.X;
                    padPosition.Y = padState.ThumbSticks.Left.Y;
                }

                // With the left trigger held, the cursor's distance from centre scales with the
                // larger axis: a deflection of 0.5 gives 0.5 * 28 = 14 and floor(12 * 14) = 168
                // pixels. Without the trigger, the cursor sits a fixed 28 pixels out.
                var distance = Math.Max(Math.Abs(padPosition.X), Math.Abs(padPosition.Y)) * 28;
                var multip = (int)Math.Floor(12 * distance);
                if (!padState.IsButtonDown(Buttons.LeftTrigger))
                {
                    multip = 28;
                }
                // Only the direction survives normalising, and the length comes from multip. Y is
                // negated because stick up is positive while screen Y grows downward.
                padPosition.Normalize();
                stickPoint = new Point((int)(sx + (padPosition.X * multip)), (int)(sy + (padPosition.Y * -multip)));
                // The mouse is moved only when the target changes and some deflection is present,
                // so with both sticks at rest the real mouse is left alone.
                if (stickPoint != lastStickPoint)
                {
                    if (Math.Abs(padPosition.X) + Math.Abs(padPosition.Y) > 0)
                    {
                        Mouse.SetPosition(stickPoint.X, stickPoint.Y);
                        lastLeftStickIndex = leftStickIndex;
                    }
                }
            }
        }

        private static KeyboardState UpdateKeys(KeyboardState keyState) {
            // Main.cUp and the other bindings are key names held as strings. Each maps to whether
            // its pad buttons are held, and the four directions also accept the left stick.
            var additionalKeys = new Dictionary<string, bool>{
                {Main.cUp, padState.IsButtonDown(Buttons.DPadUp) || padState.IsButtonDown(Buttons.LeftThumbstickUp)},
                {Main.cLeft, padState.IsButtonDown(Buttons.DPadLeft) || padState.IsButtonDown(Buttons.LeftThumbstickLeft)},
                {Main.cRight, padState.IsButtonDown(Buttons.DPadRight) || padState.IsButtonDown(Buttons.LeftThumbstickRight)},
                {Main.cDown, padState.IsButtonDown(Buttons.DPadDown) || padState.IsButtonDown(Buttons.LeftThumbstickDown)},
                {Main.cJump, padState.IsButtonDown(Buttons.A)},
                {Main.cHeal, padState.IsButtonDown(Buttons.LeftStick)},
                {Main.cInv, padState.IsButtonDown(Buttons.Start) || padState.IsButtonDown(Buttons.Back)}
            };

            var pressedKeyList = new List<Keys>();
            pressedKeyList.AddRange(keyState.GetPressedKeys());

            // Pad keys are appended to the physically pressed ones, so keyboard and pad work
            // together; each binding also logs its state to the debug list on every call.
            foreach (var additionalKey in additionalKeys) {
                if (additionalKey.Value) {
                    pressedKeyList.Add(GetKey(additionalKey.Key));
                }
                debug(additionalKey.Key + " " + additionalKey.Value + " ");
            }

            return new KeyboardState(pressedKeyList.ToArray());
        }

        private static Keys GetKey(string keyString) {
            // The parse result is ignored: a name that is not a Keys member leaves key at its
            // default, Keys.None.
            Enum.TryParse(keyString, out Keys key);
            return key;
        }

    }
}
