using RalviNix.Models;
using System.Collections.Generic;

namespace RalviNix.ViewModels
{
    public class EEDU_S_01ViewModels
    {
        // EEDU_S_01 has no navigation property, so its rows serialize as they are once the
        // context is disposed.
        public List<EEDU_S_01> Datas { get; } = new List<EEDU_S_01>();

        public void Update(IEnumerable<EEDU_S_01> datas)
        {
            Datas.AddRange(datas);
        }
    }
}
