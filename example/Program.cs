// The launcher's part: composes the extensions by MEF and calls them around the game's own steps.
// Arguments: the pad's buttons (XNA Buttons names) and sticks (Left=x,y Right=x,y); none attaches no pad.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SOLDANIX.RomTerraria.Interfaces;
using SOLDANIX.Terraria;
using Stubs;
using Terraria;

var sticks = args.Where(a => a.Contains('=')).ToDictionary(a => a.Split('=')[0],
    a => new Vector2(float.Parse(a.Split('=', ',')[1]), float.Parse(a.Split('=', ',')[2])));
var buttons = args.Where(a => !a.Contains('=')).Select(Enum.Parse<Buttons>).ToArray();
using var game = new Launcher();
if (args.Length > 0) {
    VirtualPad.Attach(buttons, sticks.GetValueOrDefault("Left"), sticks.GetValueOrDefault("Right"));
}
game.Run();

class Launcher : Main
{
    [ImportMany]
    public IEnumerable<IGameExtension> Extensions { get; set; }

    private int updates;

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
        if (++updates == 10) {
            var mouse = Mouse.GetState();
            Console.WriteLine($"keys={string.Join(",", keyState.GetPressedKeys())} item={player[myPlayer].selectedItem} " +
                $"use={player[myPlayer].controlUseItem} left={mouseState.LeftButton} right={mouseState.RightButton} mouse={mouse.X},{mouse.Y}");
            Exit();
        }
    }

    protected override void Draw(GameTime gameTime) {
        foreach (var extension in Extensions) extension.BeforeDraw(gameTime);
        base.Draw(gameTime);
        foreach (var extension in Extensions) extension.Draw(gameTime);
    }
}
