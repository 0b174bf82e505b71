SELECT {0} AS Id, naam, adres, postcode, plaats, land, telefoon, fax, email, website, btwnummer, bankrekening
  FROM {1}
 ORDER BY {0}
