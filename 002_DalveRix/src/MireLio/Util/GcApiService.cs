/*
 * Asks the server which institutions offer a department in a category and for one department's
 * details, turning failures into a false flag or a null result.
 */
using DalveRix.Model.http;
using MireLio.Model.GC;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MireLio.Util
{
    public static class GcApiService
    {
        public static async Task<OfferingsResult> institutesOffering(int departmentId, string category)
        {
            var response = await NetworkClient.get<OkResponse<List<TertiaryInstitutionDepartment>>>(
                KStrings.urlGcInstitutesOffering(departmentId, category), null);
            // A successful reply with no data still counts as failure, and offerings is never
            // null, only empty.
            return new OfferingsResult
            {
                isSuccessful = response.isSuccessful && response.data != null,
                offerings = response.data ?? new List<TertiaryInstitutionDepartment>()
            };
        }

        public static async Task<Department> departmentDetails(int departmentId)
        {
            var response = await NetworkClient.get<OkResponse<Department>>(KStrings.urlGcDepartmentDetails(departmentId), null);
            // Null on any failure, so callers must check before use.
            return response.isSuccessful ? response.data : null;
        }

        public class OfferingsResult
        {
            public bool isSuccessful { get; set; }

            public List<TertiaryInstitutionDepartment> offerings { get; set; } = new List<TertiaryInstitutionDepartment>();
        }
    }
}
