// Stand-in for RomTerraria's launcher interface: the members that ControllerTerraria implements.
using Microsoft.Xna.Framework;

namespace SOLDANIX.RomTerraria.Interfaces
{
    public interface IGameExtension
    {
        void Initialize(Game game);
        void LoadContent();
        void BeforeUpdate(GameTime gameTime);
        void Update(GameTime gameTime);
        void BeforeDraw(GameTime gameTime);
        void Draw(GameTime gameTime);
    }
}
