// Stand-in for outside code: the XML schemas of the FamilyIndex and FamilyParameters aspects.
// Only the members that the program reads and writes.
namespace Connectivity.Content.SchemaObjects.FamilyIndex
{
    public class FamilyIndex
    {
        public ParameterValues[] ParameterIndex;
        public FamilyIndexResource[] resources;
    }

    public class ParameterValues
    {
        public ParameterValue[] ParameterValue;
    }

    public class ParameterValue
    {
    }

    public class FamilyIndexResource
    {
        public string FallbackCulture;
    }
}

namespace Connectivity.Content.SchemaObjects.FamilyParameters
{
    public class FamilyParameters
    {
        public Category[] Category;
        public string DomainName;
    }

    public class Category
    {
        public string InternalName;
    }
}
