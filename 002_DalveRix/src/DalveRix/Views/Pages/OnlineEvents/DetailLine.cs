/*
 * Declares DetailLine, a plain settable record of icon, label and value with no logic or checks of
 * its own.
 */
using System.Windows;
using System.Windows.Controls;
using DalveRix.UserControls.Shared;
using MireLio.Util;
using MireLio.Util.OnlineEvents;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json.Linq;

namespace DalveRix.Views.Pages.OnlineEvents
{
    // One key/value row in an event's details card.
    public class DetailLine
    {
        public PackIconKind icon { get; set; }
        public string label { get; set; }
        public string value { get; set; }
    }
}
