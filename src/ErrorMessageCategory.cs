/// <summary>
/// Lists the categories an error message can belong to; none is value zero, so it is the enum's
/// default.
/// </summary>
internal enum ErrorMessageCategory
{
    none,
    username,
    email,
    password,
    dev,
    generic,
    NA,
}
