// The launcher's part: composes the extensions by MEF and calls them around the game's own steps.
// Arguments: the pad's buttons (XNA Buttons names) and sticks (Left=x,y Right=x,y); none attaches no pad.
// debug: sets isDebug and keeps the window open after the line, so the overlay can be watched.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SOLDANIX.RomTerraria.Interfaces;
using SOLDANIX.Terraria;
using Stubs;
using Terraria;

// Turns the arguments into a virtual pad held for the whole run, starts the game, and prints the
// one line the tests read on the tenth update. Each name=x,y argument splits on '=' and ',', so
// "Right=0.5,0" gives Right (0.5, 0); it is parsed with the invariant culture whatever LC_ALL
// says, and a repeated name makes ToDictionary throw.
var sticks = args.Where(a => a.Contains('=')).ToDictionary(a => a.Split('=')[0],
    a => new Vector2(float.Parse(a.Split('=', ',')[1], CultureInfo.InvariantCulture),
        float.Parse(a.Split('=', ',')[2], CultureInfo.InvariantCulture)));
using var game = new Launcher {debug = args.Contains("debug")};
foreach (var extension in game.Extensions.OfType<ControllerGameExtension>()) extension.isDebug = game.debug;
// Dropping debug keeps it from being parsed as a button and from counting in the test below, so
// "debug" alone attaches no pad.
args = args.Where(a => a != "debug").ToArray();
// Enum.Parse throws for a name that is not a Buttons member.
var buttons = args.Where(a => !a.Contains('=')).Select(Enum.Parse<Buttons>).ToArray();
if (args.Length > 0) {
    // A stick that is not named stays at Vector2.Zero, centred.
    VirtualPad.Attach(buttons, sticks.GetValueOrDefault("Left"), sticks.GetValueOrDefault("Right"));
}
game.Run();

class Launcher : Main
{
    [ImportMany]
    public IEnumerable<IGameExtension> Extensions { get; set; }

    public bool debug;

    private int updates;

    /// <summary>
    /// Composition fills Extensions with the IGameExtension exports of the ControllerGameExtension
    /// assembly inside the constructor, so they exist before the object initializer sets debug.
    /// </summary>
    public Launcher() {
        new CompositionContainer(new AssemblyCatalog(typeof (ControllerGameExtension).Assembly)).ComposeParts(this);
    }

    protected override void Initialize() {
        base.Initialize();
        foreach (var extension in Extensions) extension.Initialize(this);
    }

    protected override void LoadContent() {
        base.LoadContent();
        foreach (var extension in Extensions) extension.LoadContent();
    }

    protected override void Update(GameTime gameTime) {
        foreach (var extension in Extensions) extension.BeforeUpdate(gameTime);
        base.Update(gameTime);
        foreach (var extension in Extensions) extension.Update(gameTime);
        // Keys and mouse buttons come from the state the game stored during this update, and the
        // position comes from a fresh read. Without debug the game exits after printing; with
        // debug the count runs past 10, so the line prints only once.
        if (++updates == 10) {
            var mouse = Mouse.GetState();
            Console.WriteLine($"keys={string.Join(",", keyState.GetPressedKeys())} item={player[myPlayer].selectedItem} " +
                $"use={player[myPlayer].controlUseItem} left={mouseState.LeftButton} right={mouseState.RightButton} mouse={mouse.X},{mouse.Y}");
            if (!debug) Exit();
        }
    }

    protected override void Draw(GameTime gameTime) {
        foreach (var extension in Extensions) extension.BeforeDraw(gameTime);
        base.Draw(gameTime);
        foreach (var extension in Extensions) extension.Draw(gameTime);
    }
}
