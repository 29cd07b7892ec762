/*
 * Exposes three read-only JSON Web API endpoints backed by EnvEntities. GetPic returns the picture
 * record for one site, and the two GetDatas actions load a whole table into a view model and
 * serialize it. Each action opens its own context and disposes it before it returns.
 */
using RalviNix.Models;
using RalviNix.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace RalviNix.Controllers
{
    [RoutePrefix("api/AQX_P_01")]
    public class AQX_P_01Controller : ApiController
    {
        [HttpGet]
        [Route("GetPic")]
        public HttpResponseMessage GetPic(string siteName)
        {
            using (EnvEntities entities = EnvEntities.Create())
            {
                HttpResponseMessage responseMessage = new HttpResponseMessage(System.Net.HttpStatusCode.OK);
                List<PICModel> list = new List<PICModel>();
                // No order is applied, so the row taken when several share the site name is not
                // determined. An unknown site yields an empty JSON array with status 200, not 404.
                AQX_P_01_Pic dataRow =
                    entities.AQX_P_01_Pic.FirstOrDefault(a => a.LocationName.Equals(siteName));
                if (dataRow != null)
                {
                    // ToLongTimeString keeps only the time of day, formatted by the server's
                    // current culture.
                    PICModel myData = new PICModel { site = dataRow.LocationName, file = dataRow.PhotoFilePath, time = dataRow.UpdateTime.ToLongTimeString() };
                    list.Add(myData);
                }
                responseMessage.Content = new ObjectContent<IEnumerable<PICModel>>(list, new System.Net.Http.Formatting.JsonMediaTypeFormatter());
                return responseMessage;
            }
        }
    }

    [RoutePrefix("api/O_A0003_001")]
    public class O_A0003_001Controller : ApiController
    {
        [HttpGet]
        [Route("GetDatas")]
        public IHttpActionResult GetDatas()
        {
            CWA_O_A0003_001_ViewModels viewModel = new CWA_O_A0003_001_ViewModels();
            using (EnvEntities entities = EnvEntities.Create())
            {
                // AsEnumerable defers the query, so Update must run inside the using block;
                // enumerating after the context is disposed would fail.
                var datas = entities.CWA_O_A0003_001.AsEnumerable();
                viewModel.Update(datas);
            }
            return Json(viewModel);
        }
    }    
    
    [RoutePrefix("api/EEDU_S_01")]
    public class EEDU_S_01Controller : ApiController
    {
        [HttpGet]
        [Route("GetDatas")]
        public IHttpActionResult GetDatas()
        {
            EEDU_S_01ViewModels viewModel = new EEDU_S_01ViewModels();
            using (EnvEntities entities = EnvEntities.Create())
            {
                var datas = entities.EEDU_S_01.AsEnumerable();
                viewModel.Update(datas);
            }
            return Json(viewModel);
        }
    }
}
