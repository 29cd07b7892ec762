/*
 * Builds the home page: one Issue object runs four database queries, each returning its own
 * DataTable. The results are packed into IndexModel and passed to the default Index view.
 */
using RalviNix.Models;
using System;
using System.Web;
using System.Web.Mvc;
using BO = RalviNix.Models.BO;

namespace RalviNix.Controllers
{
    [PreviewFilter]
    public class IndexController : Controller
    {
        public ActionResult Index()
        {
            BO.Issue o = new BO.Issue();

            IndexModel indexModel = new IndexModel();
            indexModel.IssueSumList = o.GetIssueSumList(BO.Issue.enumLang.cht);
            indexModel.IssueClassify = o.GetIssueClassify(BO.Issue.enumLang.cht);
            // GetIssueManage takes no language; it returns every topic's managing units with both
            // the Chinese and the English unit names.
            indexModel.IssueManage = o.GetIssueManage();
            indexModel.DashBoardList = o.GetDashBoardList(BO.Issue.enumLang.cht);

            return View(indexModel);
        }

        public class IndexModel
        {
            public System.Data.DataTable IssueSumList { get; set; }
            public System.Data.DataTable DashBoardList { get; set; }
            public System.Data.DataTable IssueClassify { get; set; }
            public System.Data.DataTable IssueManage { get; set; }
        }
    }
}
