/*
 * Extension methods that turn values into small HTML fragments as MarkupString, which Blazor
 * renders as raw markup. They show either an end time or an unlimited label, and green or red
 * Bootstrap icons for booleans.
 */
using Microsoft.AspNetCore.Components;

namespace SeldeLia.DevKit.Authorization.UI.Helpers
{
    public static class HtmlHelper
    {
        public static MarkupString GetColoredEndTime(this DateTime endTime, string unlimitedLabel)
        {
            // End times more than ten years after the current local time count as unlimited, so
            // the label is shown instead of a date.
            if (endTime > DateTime.Now.AddYears(10))
                return new MarkupString($"<span>{unlimitedLabel}</span>");

            // "F" is the current culture's full date and long time pattern.
            var localEndTime = endTime.ToString("F");

            return new MarkupString($"<span>{localEndTime}</span>");
        }
        /// <summary>
        /// True gives a green check, false a red cross.
        /// </summary>
        public static MarkupString GetColoredIcon(this bool value)
        {
            var result = "";

            if (value)
                result = "<span class='text-success'><i class='bi bi-check-circle'></i></span>";
            else
                result = "<span class='text-danger'><i class='bi bi-x-circle'></i></span>";

            return new MarkupString(result);
        }

        public static MarkupString GetColoredBanIcon(this bool value)
        {
            var result = "";

            // The colours are the reverse of GetColoredIcon: true shows a red icon and false a
            // green one, with the same icon in both cases.
            if (value)
                result = "<span class='text-danger'><i class='bi bi-stoplights'></i></span>";
            else
                result = "<span class='text-success'><i class='bi bi-stoplights'></i></span>";

            return new MarkupString(result);
        }
    }
}
