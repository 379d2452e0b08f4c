// Stand-in for ShadowEngine.Sprite (ShadowEngine library): 2D sprite batching on the GL
// context. There is no context here, so the batch has nothing to create, begin or end.
namespace ShadowEngine
{
    public class Sprite
    {
        public static void Create()
        {
        }

        public static void Begin()
        {
        }

        public static void End()
        {
        }
    }
}
