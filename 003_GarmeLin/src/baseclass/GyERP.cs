/*
 * Write-only setting that passes a driver number into IM.Im2018._DriverNo.
 */
namespace baseclass
{
    public static class GyERP
    {
        public static string DriverNo
        {
            set { IM.Im2018._DriverNo = value; }
        }
    }
}
