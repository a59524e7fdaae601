/*
 * Exercises Game1 directly, without its run loop, and checks what it shows and how it reacts to
 * keys. Each test gets a fresh game whose keyboard is emptied and which has run one frame. Keys
 * are written into MonoGame's static keyboard state, and then Game1's non-public Update and Draw
 * are called through reflection with chosen elapsed times. Non-public fields are read and set the
 * same way. A last test runs the program's own entry point and ends it with Esc from another
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using WindowsGame1;
using Xunit;

// One game at a time: the keyboard that Game1 reads is MonoGame's static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Drives Game1 as Program creates it; keys go in through MonoGame's internal Keyboard.SetKeys.
public class GameTests : IDisposable
{
    const BindingFlags Inside = BindingFlags.Instance | BindingFlags.NonPublic;
    readonly Game1 game = new Game1();

    public GameTests()
    {
        // Clears keys a previous test may have left, then runs one frame so content and fields are
        // loaded before the test reads them.
        Press();
        game.RunOneFrame();
    }

    // MonoGame leaves a disposed game's GL context to the next run loop, which crashed deleting it.
    public void Dispose()
    {
        game.Dispose();
        typeof(GraphicsDevice).GetMethod("DisposeContexts", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
    }

    internal static void Press(params Keys[] keys) =>
        typeof(Keyboard).GetMethod("SetKeys", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { new List<Keys>(keys) });

    T Field<T>(string name) => (T)typeof(Game1).GetField(name, Inside).GetValue(game);

    void SetField(string name, object value) => typeof(Game1).GetField(name, Inside).SetValue(game, value);

    void Call(string method, GameTime time) => typeof(Game1).GetMethod(method, Inside).Invoke(game, new object[] { time });

    void Update(double milliseconds, params Keys[] keys)
    {
        Press(keys);
        // Only the elapsed time is set, so each call advances Game1's timing by exactly the given
        // milliseconds.
        Call("Update", new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(milliseconds)));
    }

    // Every pixel is the sprite's colour inside the centred cell, and the tile's outside it.
    Color AssertDrawn(int width, int height)
    {
        Call("Draw", new GameTime());
        var pixels = new Color[width * height];
        game.GraphicsDevice.GetBackBufferData(pixels);
        // The top-left pixel is taken as the tile colour and the centre pixel as the sprite's. For
        // 400 by 300 the cell spans x 158 to 242 and y 74 to 226, one 85 by 153 frame.
        Color tile = pixels[0], prince = pixels[height / 2 * width + width / 2];
        var cell = new Rectangle(width / 2 - 42, height / 2 - 76, 85, 153);
        int wrong = 0;
        for (int i = 0; i < pixels.Length; i++)
            if (pixels[i] != (cell.Contains(i % width, i / width) ? prince : tile))
                wrong++;
        // Also requires the tile to differ from the sprite and from CornflowerBlue, so the
        // background really was drawn over the whole window.
        Assert.Equal((0, false, false), (wrong, tile == prince, tile == Color.CornflowerBlue));
        return prince;
    }

    [Fact]
    public void StartOpensTheWindowAndLoadsTheContent()
    {
        Assert.Equal("行走中的小王子 (↑↓←→空白鍵)", game.Window.Title);
        Assert.True(game.IsMouseVisible && game.Window.AllowUserResizing);
        Assert.Equal(new Rectangle(0, 0, 400, 300), game.GraphicsDevice.Viewport.Bounds);
        var sheet = Field<Texture2D>("mySpriteTexture");
        // 340 by 612 holds four 85-pixel columns by four 153-pixel rows, the cell size AssertDrawn
        // expects.
        Assert.Equal((340, 612), (sheet.Width, sheet.Height));
    }

    [Fact]
    public void DrawTilesTheShiftedBackgroundAndCentresTheSprite()
    {
        SetField("Offset_X", 127);
        SetField("Offset_Y", 127);
        // A sheet whose cells differ: red counts the frame, green the direction.
        var sheet = new Texture2D(game.GraphicsDevice, 340, 612);
        var cells = new Color[340 * 612];
        for (int i = 0; i < cells.Length; i++)
            cells[i] = new Color(i % 340 / 85 * 60, i / 340 / 153 * 60, 255);
        sheet.SetData(cells);
        SetField("mySpriteTexture", sheet);
        SetField("Dir", 1);
        SetField("Seq", 2);
        // Dir 1 and Seq 2 must give green 60 and red 120, so Seq picks the column and Dir the row.
        Assert.Equal(new Color(120, 60, 255), AssertDrawn(400, 300));
    }

    [Fact]
    public void ArrowsTurnHimToFrame0AndTheBackgroundMovesAgainstHisWay()
    {
        foreach (var (key, dir, dx, dy) in new[] { (Keys.Down, 0, 0, -1), (Keys.Up, 1, 0, 1), (Keys.Right, 2, -1, 0), (Keys.Left, 3, 1, 0) })
        {
            SetField("Seq", 2);
            int x = Field<int>("Offset_X"), y = Field<int>("Offset_Y");
            Update(16, key);
            Update(16);
            // Expects a change of two per axis over the two updates, the key press followed by an
            // update with no key down.
            Assert.Equal((dir, 0, x + 2 * dx, y + 2 * dy), (Field<int>("Dir"), Field<int>("Seq"), Field<int>("Offset_X"), Field<int>("Offset_Y")));
        }
    }

    [Fact]
    public void WalkingFrameMovesOnPast300MillisecondsWhetherTheArrowIsHeldOrNot()
    {
        Update(16, Keys.Right);
        // 16 + 284 is exactly 300 ms, which must not yet change the frame.
        Update(284, Keys.Right);
        Assert.Equal(0, Field<int>("Seq"));
        Update(1, Keys.Right);
        Update(16, Keys.Right);
        // One more millisecond passes 300, and by the next update the frame has moved on.
        Assert.Equal(1, Field<int>("Seq"));
        // No key is down here, yet the frame still advances.
        Update(285);
        Assert.Equal(2, Field<int>("Seq"));
    }

    [Fact]
    public void SpaceTogglesOnlyOnAFreshPress()
    {
        Update(16, Keys.Space);
        Update(16, Keys.Space);
        // Holding Space over two updates must leave pcStop false.
        Assert.False(Field<bool>("pcStop"));
        Update(16);
        Update(16, Keys.Space);
        int y = Field<int>("Offset_Y");
        Update(16);
        // After a release, the next press sets pcStop, and the following update leaves Offset_Y
        // unchanged.
        Assert.Equal((true, y), (Field<bool>("pcStop"), Field<int>("Offset_Y")));
    }

    [Fact]
    public void FrameWrapsFrom3To0AndHoldsWhileHeStands()
    {
        Update(16, Keys.Right);
        SetField("Seq", 3);
        // 301 ms from frame 3 wraps to 0 rather than 4.
        Update(301);
        Assert.Equal(0, Field<int>("Seq"));
        Update(16, Keys.Space);
        Update(301);
        Assert.Equal(0, Field<int>("Seq"));
    }

    [Fact]
    public void TilesCoverTheWindowAtANegativeOffsetAfterAResize()
    {
        var graphics = Field<GraphicsDeviceManager>("graphics");
        graphics.PreferredBackBufferWidth = 530;
        graphics.PreferredBackBufferHeight = 410;
        // ApplyChanges resizes the back buffer, and RunOneFrame lets the game see the new size
        // before drawing.
        graphics.ApplyChanges();
        game.RunOneFrame();
        SetField("Offset_X", -127);
        SetField("Offset_Y", -127);
        // With offsets of -127, tiles must still cover every pixel up to 530 and 410.
        AssertDrawn(530, 410);
    }
}

public class ProgramTests
{
    [Fact]
    public void EscapeEndsTheGameThatProgramRuns()
    {
        var keys = typeof(Keyboard).GetField("_keys", BindingFlags.Static | BindingFlags.NonPublic);
        GameTests.Press();
        // Press stores a new list, so this reference changes once anything else replaces the list.
        var before = keys.GetValue(null);
        var ended = new ManualResetEventSlim();
        new Thread(() =>
        {
            // Esc goes to the keyboard of Program's game; one that keeps running fails the run.
            SpinWait.SpinUntil(() => keys.GetValue(null) != before);
            GameTests.Press(Keys.Escape);
            if (!ended.Wait(30000))
                Environment.FailFast("Esc did not end the game");
        }) { IsBackground = true }.Start();
        // Blocks until the game that Program runs exits, then ends the watchdog's wait.
        typeof(Game1).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
        ended.Set();
    }
}
