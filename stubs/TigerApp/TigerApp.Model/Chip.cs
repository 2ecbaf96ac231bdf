// Stand-in for the maker's TigerApp.Model library (not available): the card data that the chip records give.
using System;
using System.Globalization;
using TigerApp.ShellService.MVVM;

namespace TigerApp.Model
{
    /// <summary>
    /// The data of a national ID card's chip: personal data (readonly record), addresses
    /// (updateable record), photo and fingerprint templates (biometric record).
    /// </summary>
    public class Chip : ObservableObj
    {
        private string _newNid, _oldNid, _pin, _nameBangla, _nameEnglish, _fatherName, _motherName, _spouseName;
        private string _bloodGroup, _birthPlace, _presentAddress, _permanentAddress;
        private DateTime? _dateOfBirth, _issueDate;
        private byte[] _photo, _leftIndexFinger, _rightIndexFinger;

        public string NewNid { get { return _newNid; } set { Set(ref _newNid, value); } }
        public string OldNid { get { return _oldNid; } set { Set(ref _oldNid, value); } }
        public string Pin { get { return _pin; } set { Set(ref _pin, value); } }
        public string NameBangla { get { return _nameBangla; } set { Set(ref _nameBangla, value); } }
        public string NameEnglish { get { return _nameEnglish; } set { Set(ref _nameEnglish, value); } }
        public string FatherName { get { return _fatherName; } set { Set(ref _fatherName, value); } }
        public string MotherName { get { return _motherName; } set { Set(ref _motherName, value); } }
        public string SpouseName { get { return _spouseName; } set { Set(ref _spouseName, value); } }
        public string BloodGroup { get { return _bloodGroup; } set { Set(ref _bloodGroup, value); } }
        public string BirthPlace { get { return _birthPlace; } set { Set(ref _birthPlace, value); } }
        public string PresentAddress { get { return _presentAddress; } set { Set(ref _presentAddress, value); } }
        public string PermanentAddress { get { return _permanentAddress; } set { Set(ref _permanentAddress, value); } }

        public DateTime? DateOfBirth
        {
            get { return _dateOfBirth; }
            set { Set(ref _dateOfBirth, value); OnPropertyChanged(() => DateOfBirthText); }
        }

        public DateTime? IssueDate
        {
            get { return _issueDate; }
            set { Set(ref _issueDate, value); OnPropertyChanged(() => IssueDateText); }
        }

        /// <summary>JPEG photo of the card holder.</summary>
        public byte[] Photo { get { return _photo; } set { Set(ref _photo, value); } }

        /// <summary>Fingerprint templates from the biometric record.</summary>
        public byte[] LeftIndexFinger { get { return _leftIndexFinger; } set { Set(ref _leftIndexFinger, value); } }
        public byte[] RightIndexFinger { get { return _rightIndexFinger; } set { Set(ref _rightIndexFinger, value); } }

        /// <summary>Date of birth in the current UI culture.</summary>
        public string DateOfBirthText { get { return Format(DateOfBirth); } }

        /// <summary>Issue date in the current UI culture.</summary>
        public string IssueDateText { get { return Format(IssueDate); } }

        /// <summary>Empties every field.</summary>
        public void Clear()
        {
            foreach (var property in GetType().GetProperties())
            {
                if (property.CanWrite)
                    property.SetValue(this, null);
            }
        }

        /// <summary>Raises the culture-formatted properties again, e.g. after a language change.</summary>
        public void RefreshFormattedProperty()
        {
            OnPropertyChanged(() => DateOfBirthText);
            OnPropertyChanged(() => IssueDateText);
        }

        private static string Format(DateTime? date)
        {
            return date.HasValue ? date.Value.ToString("dd MMMM yyyy", CultureInfo.CurrentUICulture) : string.Empty;
        }
    }
}
