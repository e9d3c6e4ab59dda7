namespace ATL
{
    /// <summary>
    /// The type behind CFComComKomu.m_strErrorText: an opaque text buffer.
    /// </summary>
    public struct z
    {
    }
}
