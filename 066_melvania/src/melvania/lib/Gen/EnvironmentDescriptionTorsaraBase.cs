/*
 * Sets the company name "Torsara", which CompanyDirectory uses for every derived description.
 */
namespace melvania.lib.Gen
{
    public abstract class EnvironmentDescriptionTorsaraBase : EnvironmentDescription
    {
        public EnvironmentDescriptionTorsaraBase()
        {
            m_CompanyName = "Torsara";
        }
    }
}
