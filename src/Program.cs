namespace Tangram
{
#if WINDOWS
    static class Program
    {
        static void Main(string[] args)
        {
            GameLib.Util.runGame<TangramGame>("Fonts/Effloresce26BlackWhite", 0.6f);
        }
    }
#endif
}
