/*
 * Gives views read-only access to a WQX_P_01 row without exposing its site navigation or keys.
 */
using RalviNix.Models;
using System;

namespace RalviNix.ViewModels
{
    public class WQX_P_01ViewModel
    {
        /// <summary>
        /// The entity is held by reference, so each property reads its current value; if it was
        /// built with null, every getter throws NullReferenceException.
        /// </summary>
        private WQX_P_01 data;

        public WQX_P_01ViewModel(WQX_P_01 _data)
        {
            data = _data;
        }

        public string ItemName { get { return data.ItemName; } }
        public string ItemEngName { get { return data.ItemEngName; } }
        public string ItemEngAbbreviation { get { return data.ItemEngAbbreviation; } }
        public string ItemValue { get { return data.ItemValue; } }
        public string ItemUnit { get { return data.ItemUnit; } }
        public string Note { get { return data.Note; } }
        public DateTime SampleDate { get { return data.SampleDate; } }
    }
}
