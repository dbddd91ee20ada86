namespace VeldeLin
{
    /// <summary>ссылка на тип адреса</summary>
    public sealed class ReAddressType_Link : BaseLink
    {
    }

    /// <summary>ссылка на тип адреса</summary>
    public sealed class ReAddress_Link : BaseLink
    {
    }

    /// <summary>ссылка на тип адреса</summary>
    public sealed class ReAdmTerLink
    {
        /// <summary>код записи таблицы RE_ADM_TER - уникальный код записи справочника что -то типа id </summary>
        public string soato
        {
            // Kept as a string. FindBy_SOATO trims it and compares it exactly with the "soato" key
            // in the file.
            get;
            set;
        }
    }

    /// <summary>ссылка на тип адреса</summary>
    public sealed class ReDistrictLink : BaseLink
    {
    }

    /// <summary>ссылка на тип адреса</summary>
    public sealed class ReLocalityTypeLink : BaseLink
    {
    }

    /// <summary>ссылка на тип адреса</summary>
    public sealed class ReRegionLink : BaseLink
    {
    }
}
