// Stand-in for the gamepad: a virtual SDL game controller that MonoGame reads as a real one.
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Stubs
{
    public static class VirtualPad
    {
        private const string Sdl = "libSDL2-2.0.so.0";

        // XNA's buttons in the order of SDL's controller buttons.
        private static readonly Buttons[] sdlButtons = {
            Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Back, Buttons.BigButton, Buttons.Start,
            Buttons.LeftStick, Buttons.RightStick, Buttons.LeftShoulder, Buttons.RightShoulder,
            Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight
        };

        [DllImport(Sdl)] private static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport(Sdl)] private static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport(Sdl)] private static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
        [DllImport(Sdl)] private static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);

        // Attaches a pad that holds these buttons and sticks (-1 to 1, y up) until the process ends.
        // SDL reads a trigger axis from -1 (released) to 1 (pulled).
        public static void Attach(Buttons[] buttons, Vector2 left, Vector2 right) {
            var pad = SDL_JoystickOpen(SDL_JoystickAttachVirtual(1, 6, 15, 0));
            float[] axes = {
                left.X, -left.Y, right.X, -right.Y,
                Array.IndexOf(buttons, Buttons.LeftTrigger) >= 0 ? 1 : -1,
                Array.IndexOf(buttons, Buttons.RightTrigger) >= 0 ? 1 : -1
            };
            for (var i = 0; i < axes.Length; i++) {
                SDL_JoystickSetVirtualAxis(pad, i, (short) Math.Clamp(axes[i] * 32767, -32768, 32767));
            }
            foreach (var button in buttons) {
                var i = Array.IndexOf(sdlButtons, button);
                // Buttons outside SDL's list are never pressed on this pad; the triggers are set
                // only as axes.
                if (i >= 0) {
                    SDL_JoystickSetVirtualButton(pad, i, 1);
                }
            }
        }
    }
}
