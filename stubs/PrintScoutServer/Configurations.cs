// Stand-in for PrintScout.Configurations (001 src/PrintScout/Configurations.cs) inside the server stand-in:
// only what the linked Packer reads. The server packs for the client's assembly, in packs that fit the
// client's web service packer (10240 bytes) and therefore mail too.
namespace PrintScout
{
    public class Configurations
    {
        private static Configurations singletone = new Configurations();

        public static Configurations Get()
        {
            return singletone;
        }

        public string DestinationAssemblyName
        {
            get { return "PrintScoutClient"; }
        }

        public int MaxPackSize
        {
            get { return 10240; }
        }

        public byte EstimatedCompressionLevel
        {
            get { return 0; }
        }
    }
}
