/*
 * Plain holder for a guide record's SURNAME string.
 */
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace GarveVo
{
    public class Guide
    {
        public string SURNAME { get; set; }
    }
}
