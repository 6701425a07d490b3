// Stand-in for the licence API library (grdlic), which is not served. It stands for a licence
// server that always refuses: Login never answers GRDLIC_OK, and nothing can make it pass.
namespace grdlic.GrdlicApi
{
    public enum Status
    {
        GRDLIC_OK = 0,
        GRDLIC_ERROR_NO_LICENSE_SERVER = 1,
    }

    public sealed class VendorCodes
    {
        public VendorCodes(uint publicCode, uint privateReadCode, uint privateWriteCode)
        {
        }
    }
}

namespace grdlic
{
    using grdlic.GrdlicApi;

    public sealed class Feature
    {
        public Feature(uint featureId)
        {
            FeatureId = featureId;
        }

        public uint FeatureId { get; }

        public Status Login(VendorCodes codes, string attributes) => Status.GRDLIC_ERROR_NO_LICENSE_SERVER;

        public Status GetTimeLimit(out long timeLimit)
        {
            timeLimit = 0;
            return Status.GRDLIC_ERROR_NO_LICENSE_SERVER;
        }

        public Status MemoryRead(uint areaId, uint offset, uint flags, byte[] data) => Status.GRDLIC_ERROR_NO_LICENSE_SERVER;
    }
}
