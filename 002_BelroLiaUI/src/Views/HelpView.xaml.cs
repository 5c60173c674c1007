/*
 * A help panel that lets the user search two fixed tables of parameter groups, each pairing a
 * display name with a comma-separated list of ID numbers. A static device name, stored by Process,
 * decides which table the search button filters: "Unit Ventilator" selects the first table, and
 * any other value, including null when Process was never called, selects the second. Matching is a
 * case-insensitive substring test on the group name. The hits become row items with alternating
 * backgrounds, and these replace the list box's contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BelroLia.UI.Views
{
    public partial class HelpView : UserControl
    {
        #region My List

        public class ParameterGid
        {
            public string gidName { get; set; }
            public string gidParameter { get; set; }
        }

        /// <summary>
        /// Row model handed to the list box: a filtered ParameterGid plus the stripe brush chosen
        /// for its position in the results.
        /// </summary>
        public class ParameterGidItem
        {
            public string gidName { get; set; }
            public string gidParameter { get; set; }
            public Brush Background { get; set; }
        }

        private List<ParameterGid> parameterGids = new List<ParameterGid>
        {
            new ParameterGid{ gidName="WLC: Fan Speed", gidParameter="111, 112, 113, 114, 115"},
            new ParameterGid{ gidName="WLC: Set Temperature", gidParameter="121, 122, 123, 135"},
            new ParameterGid{ gidName="WLC: Sensor Reading", gidParameter="211, 212, 213, 216, 217, 218, 221, 245, 244, 243, 242, 241, 240, 235, 234, 233, 232, 231, 230"},
            new ParameterGid{ gidName="WLC: Output", gidParameter="311, 312, 313, 314, 320, 321, 322, 323, 324, 325"},
            new ParameterGid{ gidName="WLC: Faults", gidParameter="411, 412, 415, 416, 417, 418"}
        };

        private List<ParameterGid> wlc700ParameterGids = new List<ParameterGid>
        {
            new ParameterGid{ gidName="WLC700: Fan Speed", gidParameter="103,104,105,106,115,116,117,118,119,120,122,123,124,131,132,190,191,192,193,194,285"},
            new ParameterGid{ gidName="WLC700: Set Temperature", gidParameter="121, 122, 123, 135"},
            new ParameterGid{ gidName="WLC700: Sensor Reading", gidParameter="201,202,203,204"},
            new ParameterGid{ gidName="WLC700: Output", gidParameter="311, 312, 313, 314, 320, 321, 322, 323, 324, 325"},
            new ParameterGid{ gidName="WLC700: Faults", gidParameter="400, 401, 402, 403, 404, 405, 406, 407, 408, 409, 410, 411, 412, 413, 414, 415, 416, 417, 418, 419, 420, 421, 422, 423, 424, 425, 426, 427, 428, 429, 430, 431, 432, 433, 434, 435, 436, 437, 438, 439, 440, 441, 442, 443, 444, 445, 446, 447, 448, 449, 450, 451, 452, 453, 454, 455, 456, 457, 458, 459, 460, 461, 462, 463, 464, 465, 466, 467, 468, 469, 470, 471, 472, 473, 474, 475, 476, 477, 478, 479, 480, 481, 482, 483, 484, 485, 486, 487, 488, 489, 490, 491, 492, 493, 494, 495, 496, 497, 498, 499, 500, 501, 502, 503, 504, 505, 506, 507, 508, 509, 510, 511, 512, 513, 514, 515, 516, 517, 518, 519, 520, 521, 522, 523, 524, 525, 526, 527, 528, 529, 530, 531, 532, 533, 534, 535, 536, 537, 538, 539, 540, 541, 542, 543, 544, 545, 546, 547, 548, 549, 550, 551, 552, 553, 554, 555, 556, 557, 558, 559, 560, 561, 562, 563, 564, 565, 566, 567, 568, 569, 570, 571, 572, 573, 574, 575, 576, 577, 578, 579, 580, 581, 582, 583, 584, 585, 586, 587, 588, 589, 590, 591, 592, 593, 594, 595, 596, 597, 598, 599, 600"}
        };
        #endregion

        /// <summary>
        /// Static, so it is shared by every HelpView instance, and the most recent Process call
        /// decides the table for all of them.
        /// </summary>
        private static string NameDevice;

        public HelpView()
        {
            InitializeComponent();
        }

        private void Button_Search(object sender, RoutedEventArgs e)
        {
            // Exact, case-sensitive comparison, so a differently cased name falls through to the
            // second table.
            if (NameDevice == "Unit Ventilator")
            {
                string searchTerm = txtSearch.Text;
                FilterParameterGids(searchTerm);
            }
            else
            {
                string searchTerm = txtSearch.Text;
                FilterWlc700ParameterGids(searchTerm);
            }
        }

        private void FilterParameterGids(string searchTerm)
        {
            // An empty search term matches every row, because Contains of an empty string is true.
            // The Select index counts only rows that passed the filter, so the stripes stay
            // alternating in what is shown. For example, if only the first and third groups match,
            // they get indices 0 and 1: White, then the brush parsed from "#DCF3FD".
            List<ParameterGidItem> newSourceList = parameterGids
                .Where(parameterGid => parameterGid.gidName.ToLower().Contains(searchTerm.ToLower()))
                .Select((parameterGid, index) => new ParameterGidItem
                {
                    gidName = parameterGid.gidName,
                    gidParameter = parameterGid.gidParameter,
                    Background = index % 2 == 0 ? Brushes.White : (SolidColorBrush)new BrushConverter().ConvertFrom("#DCF3FD")
                }).ToList();
            // Assigning a new list replaces the previous results wholesale rather than updating
            // them in place.
            listBox.ItemsSource = newSourceList;
        }

        private void FilterWlc700ParameterGids(string searchTerm)
        {
            // Same filtering and striping as FilterParameterGids, applied to the second table.
            List<ParameterGidItem> newSourceList = wlc700ParameterGids
                .Where(parameterGid => parameterGid.gidName.ToLower().Contains(searchTerm.ToLower()))
                .Select((parameterGid, index) => new ParameterGidItem
                {
                    gidName = parameterGid.gidName,
                    gidParameter = parameterGid.gidParameter,
                    Background = index % 2 == 0 ? Brushes.White : (SolidColorBrush)new BrushConverter().ConvertFrom("#DCF3FD")
                }).ToList();
            listBox.ItemsSource = newSourceList;
        }

        /// <summary>
        /// Takes effect only on the next search button click; rows already shown are not refreshed.
        /// </summary>
        public static void Process(string nameDevice)
        {
            NameDevice = nameDevice;
        }
    }
}
