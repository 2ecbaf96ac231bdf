// Stand-in for the maker's TigerApp.MrzDecoder library (not available): the data of a machine readable zone.
namespace TigerApp.MrzDecoder.record
{
    public enum MrzSex
    {
        Male,
        Female,
        Unspecified
    }

    /// <summary>A date as the MRZ holds it: the year has two digits.</summary>
    public class MrzDate
    {
        public int day;
        public int month;
        public int year;
    }

    public class MrzRecord
    {
        public string DocumentNumber { get; set; }
        public string Surname { get; set; }
        public string GivenNames { get; set; }
        public MrzSex Sex { get; set; }
        public MrzDate DateOfBirth { get; set; }
        public MrzDate ExpirationDate { get; set; }
        public string Nationality { get; set; }
    }
}
