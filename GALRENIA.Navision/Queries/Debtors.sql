SELECT
    C.[No_]                             AS Id,
    C.[Name]                            AS CompanyName,
    C.[Address]                         AS StreetAddressStreet,
    C.[Address 2]                       AS StreetAddressProperty,
    C.[Post Code]                       AS StreetAddressPostalCode,
    C.[City]                            AS StreetAddressCity,
    C.[Country_Region Code]             AS StreetAddressCountry,
    C.[Phone No_]                       AS Telephone,
    C.[Fax No_]                         AS Fax,
    C.[E-Mail]                          AS Email,
    C.[Home Page]                       AS Website,
    C.[VAT Registration No_]            AS VATNumber,
    (SELECT TOP 1 B.[Bank Account No_] FROM [{0}$Customer Bank Account] AS B
        WHERE B.[Customer No_] = C.[No_] ORDER BY B.[Code]) AS BankAccount1,
    (SELECT TOP 1 B.[IBAN] FROM [{0}$Customer Bank Account] AS B
        WHERE B.[Customer No_] = C.[No_] ORDER BY B.[Code]) AS BankAccount2
FROM
    [{0}$Customer] AS C
ORDER BY
    C.[No_]
