/*
 * Scrolls a tiled background behind a walking sprite that stays centred in the window, using a
 * 4-by-4 sprite sheet. Update reads the arrow keys and Space, then sets the shared fields Dir
 * (sheet row), Seq (sheet column), pcStop and the background offsets. Draw reads those fields to
 * place the tiles and pick one frame. LoadContent must run before Draw, because Draw uses both
 * textures.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WindowsGame1
{
    // Game1 继承 Game 类别
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        // Example. Simple AnimationController 
        GraphicsDeviceManager graphics; // 绘图器管理
        SpriteBatch spriteBatch; // 画笔
        Texture2D myBGTexture; // 背景图
        Texture2D mySpriteTexture; // 精灵图
        int Offset_X = 0; // 背景图位移量 X
        int Offset_Y = 0; // 背景图位移量 Y
        /// <summary>
        /// Indexed [row, column]: the row is the direction Dir and the column is the frame Seq.
        /// Each cell is one pcW by pcH slice of the sheet.
        /// </summary>
        Rectangle[,] srcRect = new Rectangle[4, 4];
        int pcW = 85; // 宽度
        int pcH = 153; // 高度
        KeyboardState oldState; // 原按键
        int Dir = 0; // 方向
        int Seq = 0; // 帧
        bool pcStop = true; // 动停状态 (Stop: 停止，Start 行走)
        double StepDuration = 0; // 累计毫秒控制帧切换时间

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            // 使用者介面
            IsMouseVisible = true; // 设定鼠标指标可见
            Window.AllowUserResizing = true; // 允许调整视窗大小
            graphics.PreferredBackBufferWidth = 400; // 窗体视窗宽度
            graphics.PreferredBackBufferHeight = 300; // 窗体视窗高度
            Window.Title = "行走中的小王子 (↑↓←→空白鍵)";

            // For example, srcRect[2, 1] becomes Rectangle(85, 306, 85, 153), the second frame of
            // the Right row.
            for (int Y = 0; Y < 4; Y++) // 共有  4 列
                for (int X = 0; X < 4; X++) // 共有  4 行
                    srcRect[Y, X] = new Rectangle(X * pcW, Y * pcH, pcW, pcH);                                       
        }       
        protected override void Initialize()
        {            
            base.Initialize();
        }        
        protected override void LoadContent()
        {
            // 建立 spriteBatch
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // 指定参考之内容
            myBGTexture = Content.Load<Texture2D>("seamless");
            mySpriteTexture = Content.Load<Texture2D>("Prince");               
        }        
        protected override void UnloadContent()
        {
            
        }       
        protected override void Update(GameTime gameTime)
        {
            // （游戏手把）判断是不是有按下「返回」键
            GamePadState gpState = GamePad.GetState(PlayerIndex.One);
            if (gpState.Buttons.Back == ButtonState.Pressed)
                this.Exit();
            // 取得键盘的状态
            KeyboardState keyboard = Keyboard.GetState();
            // （键盘）判断玩家指令（Esc 表离开）
            if (keyboard.IsKeyDown(Keys.Escape))
                this.Exit();
            else if (keyboard.IsKeyDown(Keys.Up) == true) // Up
            { Dir = 1; if (oldState.IsKeyUp(Keys.Up)) Seq = 0; pcStop = false; }
            else if (keyboard.IsKeyDown(Keys.Down) == true) // Down
            { Dir = 0; if (oldState.IsKeyUp(Keys.Down)) Seq = 0; pcStop = false; } 
            else if (keyboard.IsKeyDown(Keys.Right) == true) // Right
            { Dir = 2; if (oldState.IsKeyUp(Keys.Right)) Seq = 0; pcStop = false; }
            else if (keyboard.IsKeyDown(Keys.Left) == true) // Left
            { Dir = 3; if (oldState.IsKeyUp(Keys.Left)) Seq = 0; pcStop = false; }
            else if (keyboard.IsKeyDown(Keys.Space) == true && oldState.IsKeyUp(Keys.Space)) // Space
                pcStop = !pcStop;

            if (pcStop == false)
            {
                // At about 16.7 ms per Update, 18 updates give 300.6 ms, which is more than 300.
                // So the frame advances about every 18 updates. Resetting to 0 drops the
                // overshoot.
                StepDuration = StepDuration + gameTime.ElapsedGameTime.TotalMilliseconds;
                if (StepDuration > 300) // 以毫秒來判斷
                {
                    StepDuration = 0; // 歸零
                    // Wraps 3 back to 0, so Seq always stays a valid column index.
                    Seq++; Seq = Seq % 4; // 变化帧数
                }
            }
            // Saved after all key checks so the next Update can detect a fresh key press.
            oldState = keyboard;

            if (!pcStop)
            {
                // The background moves one pixel per Update whatever the elapsed time, opposite to
                // the walk. Pressing Right lowers Offset_X, which shifts the tiles left.
                switch (Dir)
                {
                    case 1: Offset_Y = Offset_Y + 1; break; // 1 Up
                    case 0: Offset_Y = Offset_Y - 1; break; // 0 Down
                    case 2: Offset_X = Offset_X - 1; break; // 2 Right
                    case 3: Offset_X = Offset_X + 1; break; // 3 Left
                }
            }
            
            base.Update(gameTime);
        }
        protected override void Draw(GameTime gameTime)
        {           
            GraphicsDevice.Clear(Color.CornflowerBlue);
            int ClientWidth = graphics.GraphicsDevice.Viewport.Width;
            int ClientHeight = graphics.GraphicsDevice.Viewport.Height;

            // 绘出背景
            spriteBatch.Begin();          
            // C# % keeps the sign, so an Offset_X of -130 with a 100-wide tile gives -30. Starting
            // at -1 and ending one past the count covers both edges after such a shift.
            for (int I = -1; I <= (ClientWidth / myBGTexture.Width) + 1; I ++) // 向x轴递增
            {
                for (int J = -1; J <= (ClientHeight / myBGTexture.Height) + 1; J++) // 向y轴递增
                {
                    Vector2 position = new Vector2(I * myBGTexture.Width + Offset_X % myBGTexture.Width, J * myBGTexture.Height + Offset_Y % myBGTexture.Height);
                    spriteBatch.Draw(myBGTexture, position, Color.White);
                }
            }
            
            // 绘出精灵
            Rectangle destRect = new Rectangle(base.Window.ClientBounds.Width / 2 - pcW / 2, base.Window.ClientBounds.Height / 2 - pcH / 2, pcW, pcH);
            // Drawn after the background so the sprite appears on top.
            spriteBatch.Draw(mySpriteTexture, destRect, srcRect[Dir, Seq], Color.White);
            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
