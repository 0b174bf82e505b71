SELECT
    V.[No_]                             AS Id,
    V.[Name]                            AS CompanyName,
    V.[Address]                         AS StreetAddressStreet,
    V.[Address 2]                       AS StreetAddressProperty,
    V.[Post Code]                       AS StreetAddressPostalCode,
    V.[City]                            AS StreetAddressCity,
    V.[Country_Region Code]             AS StreetAddressCountry,
    V.[Phone No_]                       AS Telephone,
    V.[Fax No_]                         AS Fax,
    V.[E-Mail]                          AS Email,
    V.[Home Page]                       AS Website,
    V.[VAT Registration No_]            AS VATNumber,
    (SELECT TOP 1 B.[Bank Account No_] FROM [{0}$Vendor Bank Account] AS B
        WHERE B.[Vendor No_] = V.[No_] ORDER BY B.[Code]) AS BankAccount1,
    (SELECT TOP 1 B.[IBAN] FROM [{0}$Vendor Bank Account] AS B
        WHERE B.[Vendor No_] = V.[No_] ORDER BY B.[Code]) AS BankAccount2
FROM
    [{0}$Vendor] AS V
ORDER BY
    V.[No_]
