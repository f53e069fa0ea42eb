// Stand-in for the comparison engine library's database factory.
namespace ZalriLio.SQLCompare.Engine.Model;

public static class ModelFactory
{
    public static class DatabaseFactory
    {
        /// <summary>
        /// An empty database to deploy to; toolbox metadata is not modelled by this stand-in.
        /// </summary>
        public static Database CreateEmptyTarget(bool isToolboxMetadata) => new();
    }
}
