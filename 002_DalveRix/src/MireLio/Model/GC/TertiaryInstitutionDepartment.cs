/*
 * An institution's offering of a department, with its cut-off mark when it has one.
 */
namespace MireLio.Model.GC
{
    public class TertiaryInstitutionDepartment
    {
        public TertiaryInstitution tertiary_institution { get; set; }
        public double? cut_off_mark { get; set; }
    }
}
