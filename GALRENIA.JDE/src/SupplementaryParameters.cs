namespace TALDAVIA.DC
{
    /// <summary>
    /// Names of the JD Edwards connector parameters; the connectors and <see cref="JDEConnection"/>
    /// take them through <c>nameof</c>, so a parameter and its reader share one spelling.
    /// </summary>
    public enum SupplementaryParameters
    {
        server,
        database,
        integratedsecurity,
        username,
        password,
        tableprefix,
        company,
        yearfirst,
        periodfirst,
        periodlast,
        dateopenbal,
        dateapar,
        accountStructure,
        protocol,
        port,
        servicename
    }
}
