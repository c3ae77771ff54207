// Stand-in for the outside library Zenvevo.Library.Util, which can't be had here.
// Only what the app calls: MySK, the bearer token made from the backend's date.
// A plain sign-in stand-in: no secret, the token is just the date it gets (now when null) in a fixed form.
using System.Globalization;
using System.Text;

namespace Zenvevo.Library.Util;

public static class UtilsMethods
{
    public static string MySK(DateTime? date)
    {
        var stamp = (date ?? DateTime.Now).ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture);
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(stamp));
    }
}
