/*
 * Translates a text's trailing word between a language chosen by the caller and one shared set of
 * nine table entries, returning that text's form in the chosen language. Every string involved,
 * including the language names, is fetched by number from StringTable.LocalizedText at call time.
 * The chosen language selects one of eight branches. In each branch, the first pass rewrites the
 * caller's text, via the ref parameter, to one of nine shared entries. The second pass maps that
 * shared entry back to the branch's own entry, which becomes the return value. Beyond the caller's
 * ref argument, no state is kept between calls.
 */
namespace MacMBoxExport
{
    public partial class MailboxExporter
        {
            /// <summary>
            /// Works in two passes inside whichever language branch matches. The first pass looks
            /// at the end of strText and, on a hit, replaces the whole of strText with one of nine
            /// shared entries (6646, 6694, 6728, 6760, 6804, 6856, 6886, 6914, 6942), the same nine
            /// in every branch. The second pass lower-cases strText and picks the branch's entry
            /// for that shared slot as the result. The caller therefore gets two outputs: the
            /// shared form through the ref argument and the language-specific form as the return
            /// value.
            /// </summary>
            public string ReturnLanguageText(ref string strText, string selectedLang)
            {
                // Stays empty when selectedLang matches no branch or when the second pass finds no
                // suffix. The caller cannot tell these two cases apart from the return value
                // alone.
                string strDat = string.Empty;

                // String == compares ordinally, so selectedLang must equal the table entry
                // exactly, with case and spacing included. Branches are tried top to bottom and
                // the first equal one wins. If no branch matches, strText is never read or
                // written, so even a null strText passes through untouched and the method returns
                // the empty string.
                if (selectedLang == StringTable.LocalizedText.Get(6600))
                {
                    // Matches with EndsWith, so any text whose tail equals the entry counts, not
                    // only an exact equal. The chain stops at the first hit. If one entry in this
                    // list is itself a suffix of a later one, the earlier slot wins. On a hit,
                    // strText is overwritten completely, so any prefix the caller had is lost
                    // through the ref parameter. A null strText throws here because EndsWith is
                    // called on it.
                    if (strText.EndsWith(StringTable.LocalizedText.Get(6611)))
                    {
                        // Traced: text ending with entry 6611 becomes exactly entry 6646. If the
                        // lower-cased 6646 ends with 6646 itself and not with an earlier entry,
                        // the second pass returns entry 6611. The language-specific value that was
                        // detected at the end is therefore handed back as the result, while the
                        // caller's variable now holds the shared form.
                        strText = StringTable.LocalizedText.Get(6646);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(6673)))
                    {
                        strText = StringTable.LocalizedText.Get(6694);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(6705)))
                    {
                        strText = StringTable.LocalizedText.Get(6728);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(6741)))
                    {
                        strText = StringTable.LocalizedText.Get(6760);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(6773)))
                    {
                        strText = StringTable.LocalizedText.Get(6804);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(6825)))
                    {
                        strText = StringTable.LocalizedText.Get(6856);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(6873)))
                    {
                        strText = StringTable.LocalizedText.Get(6886);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(6903)))
                    {
                        strText = StringTable.LocalizedText.Get(6914);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(6925)))
                    {
                        strText = StringTable.LocalizedText.Get(6942);
                    }

                    // Second pass. Only strText is lower-cased, using the current culture, and the
                    // table entry is not, so a slot can match only if its shared entry is already
                    // lower-case. When the first pass made no change, the caller's original text
                    // is tested here. A text that already ends with a shared entry still yields
                    // this branch's entry and leaves strText as it was.
                    if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6646)))
                    {
                        // The entry chosen for each slot here mirrors the one tested for the same
                        // slot in the first pass. A round trip through both passes therefore
                        // returns the detected entry unchanged, as long as the chains stay in
                        // step.
                        strDat = StringTable.LocalizedText.Get(6611);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6694)))
                    {
                        strDat = StringTable.LocalizedText.Get(6673);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6728)))
                    {
                        strDat = StringTable.LocalizedText.Get(6705);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6760)))
                    {
                        strDat = StringTable.LocalizedText.Get(6741);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6804)) || strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6953)))
                    {
                        // The fifth slot also accepts entry 6953. The first pass never assigns
                        // 6953 to strText, so this alternative can only fire for text that already
                        // ends with it on entry or for a shared entry that ends with it. Both
                        // routes give this branch's fifth entry.
                        strDat = StringTable.LocalizedText.Get(6773);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6856)))
                    {
                        strDat = StringTable.LocalizedText.Get(6825);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6886)))
                    {
                        strDat = StringTable.LocalizedText.Get(6873);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6914)))
                    {
                        strDat = StringTable.LocalizedText.Get(6903);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6942)))
                    {
                        // If none of the nine shared entries ends the lower-cased text, strDat
                        // keeps its empty value. That can happen even after the first pass has
                        // already rewritten strText, so the ref argument may change while the
                        // result is empty.
                        strDat = StringTable.LocalizedText.Get(6925);
                    }
                }
                else if (selectedLang == StringTable.LocalizedText.Get(6962))
                {
                    // Second language branch, with the same structure as the first. Only the nine
                    // detected entries (6975 to 7181) differ, and each still maps to the same
                    // shared entry in the same slot order. Keeping the slot order identical across
                    // branches is what lets the second pass work from shared entries alone.
                    if (strText.EndsWith(StringTable.LocalizedText.Get(6975)))
                    {
                        strText = StringTable.LocalizedText.Get(6646);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7012)))
                    {
                        strText = StringTable.LocalizedText.Get(6694);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7049)))
                    {
                        strText = StringTable.LocalizedText.Get(6728);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7076)))
                    {
                        strText = StringTable.LocalizedText.Get(6760);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7097)))
                    {
                        strText = StringTable.LocalizedText.Get(6804);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7130)))
                    {
                        strText = StringTable.LocalizedText.Get(6856);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7147)))
                    {
                        strText = StringTable.LocalizedText.Get(6886);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7168)))
                    {
                        strText = StringTable.LocalizedText.Get(6914);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7181)))
                    {
                        strText = StringTable.LocalizedText.Get(6942);
                    }

                    // Maps the shared slot back to this branch's entries, in the same order as the
                    // detection chain above. Example: input ending with 7049 becomes 6728 in the
                    // first pass and, when the third slot is the first to match here, returns
                    // 7049.
                    if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6646)))
                    {
                        strDat = StringTable.LocalizedText.Get(6975);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6694)))
                    {
                        strDat = StringTable.LocalizedText.Get(7012);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6728)))
                    {
                        strDat = StringTable.LocalizedText.Get(7049);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6760)))
                    {
                        strDat = StringTable.LocalizedText.Get(7076);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6804)) || strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6953)))
                    {
                        // As in every branch, the fifth slot accepts either 6804 or 6953. Both
                        // return this branch's fifth entry, 7097.
                        strDat = StringTable.LocalizedText.Get(7097);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6856)))
                    {
                        strDat = StringTable.LocalizedText.Get(7130);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6886)))
                    {
                        strDat = StringTable.LocalizedText.Get(7147);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6914)))
                    {
                        strDat = StringTable.LocalizedText.Get(7168);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6942)))
                    {
                        strDat = StringTable.LocalizedText.Get(7181);
                    }
                }
                else if (selectedLang == StringTable.LocalizedText.Get(7192))
                {
                    // Third language branch, with detected entries 7205 to 7393. Its seventh
                    // entry, 7359, also appears as the seventh entry of the branches for 7654 and
                    // 7809. A text ending with it is read as slot seven whichever of those three
                    // languages is selected.
                    if (strText.EndsWith(StringTable.LocalizedText.Get(7205)))
                    {
                        strText = StringTable.LocalizedText.Get(6646);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7242)))
                    {
                        strText = StringTable.LocalizedText.Get(6694);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7265)))
                    {
                        strText = StringTable.LocalizedText.Get(6728);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7288)))
                    {
                        // The fourth slot is tested only after the first three have failed. The
                        // order of these else-if checks is therefore part of the rule whenever
                        // entries overlap at the end.
                        strText = StringTable.LocalizedText.Get(6760);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7305)))
                    {
                        strText = StringTable.LocalizedText.Get(6804);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7342)))
                    {
                        strText = StringTable.LocalizedText.Get(6856);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7359)))
                    {
                        strText = StringTable.LocalizedText.Get(6886);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7376)))
                    {
                        strText = StringTable.LocalizedText.Get(6914);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7393)))
                    {
                        strText = StringTable.LocalizedText.Get(6942);
                    }

                    // Reverse map for the third branch. The entry returned for each slot is the
                    // same one that was tested in the matching else-if of the detection chain.
                    if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6646)))
                    {
                        strDat = StringTable.LocalizedText.Get(7205);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6694)))
                    {
                        strDat = StringTable.LocalizedText.Get(7242);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6728)))
                    {
                        strDat = StringTable.LocalizedText.Get(7265);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6760)))
                    {
                        strDat = StringTable.LocalizedText.Get(7288);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6804)) || strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6953)))
                    {
                        // Fifth slot, accepting 6804 or 6953 as elsewhere. The result is entry
                        // 7305.
                        strDat = StringTable.LocalizedText.Get(7305);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6856)))
                    {
                        strDat = StringTable.LocalizedText.Get(7342);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6886)))
                    {
                        strDat = StringTable.LocalizedText.Get(7359);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6914)))
                    {
                        strDat = StringTable.LocalizedText.Get(7376);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6942)))
                    {
                        strDat = StringTable.LocalizedText.Get(7393);
                    }
                }
                else if (selectedLang == StringTable.LocalizedText.Get(7408))
                {
                    // Fourth language branch, with detected entries 7423 to 7643. Its seventh
                    // entry, 7609, is shared with the branch for 7969. Both branches therefore
                    // rewrite such text to 6886 and return 7609.
                    if (strText.EndsWith(StringTable.LocalizedText.Get(7423)))
                    {
                        strText = StringTable.LocalizedText.Get(6646);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7464)))
                    {
                        strText = StringTable.LocalizedText.Get(6694);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7501)))
                    {
                        strText = StringTable.LocalizedText.Get(6728);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7536)))
                    {
                        // A hit here discards the caller's text and keeps only shared entry 6760.
                        // Any later code that needs the original text must save it before calling.
                        strText = StringTable.LocalizedText.Get(6760);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7553)))
                    {
                        strText = StringTable.LocalizedText.Get(6804);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7590)))
                    {
                        strText = StringTable.LocalizedText.Get(6856);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7609)))
                    {
                        strText = StringTable.LocalizedText.Get(6886);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7630)))
                    {
                        strText = StringTable.LocalizedText.Get(6914);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7643)))
                    {
                        strText = StringTable.LocalizedText.Get(6942);
                    }

                    // Reverse map for the fourth branch. It mirrors the detection chain slot for
                    // slot, so changing one entry means changing it in both chains of this branch.
                    if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6646)))
                    {
                        strDat = StringTable.LocalizedText.Get(7423);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6694)))
                    {
                        strDat = StringTable.LocalizedText.Get(7464);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6728)))
                    {
                        strDat = StringTable.LocalizedText.Get(7501);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6760)))
                    {
                        strDat = StringTable.LocalizedText.Get(7536);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6804)) || strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6953)))
                    {
                        // The fifth slot again accepts 6804 or 6953 and gives 7553.
                        strDat = StringTable.LocalizedText.Get(7553);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6856)))
                    {
                        strDat = StringTable.LocalizedText.Get(7590);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6886)))
                    {
                        strDat = StringTable.LocalizedText.Get(7609);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6914)))
                    {
                        strDat = StringTable.LocalizedText.Get(7630);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6942)))
                    {
                        strDat = StringTable.LocalizedText.Get(7643);
                    }
                }
                else if (selectedLang == StringTable.LocalizedText.Get(7654))
                {
                    // Fifth language branch. Two of its entries are not its own: slot six uses
                    // 7746, which the 7809 branch also uses, and slot seven uses 7359, shared with
                    // the 7192 and 7809 branches.
                    if (strText.EndsWith(StringTable.LocalizedText.Get(7669)))
                    {
                        strText = StringTable.LocalizedText.Get(6646);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7692)))
                    {
                        strText = StringTable.LocalizedText.Get(6694);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7705)))
                    {
                        strText = StringTable.LocalizedText.Get(6728);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7718)))
                    {
                        strText = StringTable.LocalizedText.Get(6760);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7731)))
                    {
                        strText = StringTable.LocalizedText.Get(6804);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7746)))
                    {
                        strText = StringTable.LocalizedText.Get(6856);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7359)))
                    {
                        // Entry 7359 is the third branch's seventh entry. Reusing it here means
                        // the same ending is treated as slot seven in this language too.
                        strText = StringTable.LocalizedText.Get(6886);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7765)))
                    {
                        strText = StringTable.LocalizedText.Get(6914);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7784)))
                    {
                        strText = StringTable.LocalizedText.Get(6942);
                    }

                    // Reverse map for the fifth branch. Slots six and seven return the shared
                    // entries 7746 and 7359 rather than entries unique to this branch.
                    if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6646)))
                    {
                        strDat = StringTable.LocalizedText.Get(7669);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6694)))
                    {
                        strDat = StringTable.LocalizedText.Get(7692);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6728)))
                    {
                        strDat = StringTable.LocalizedText.Get(7705);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6760)))
                    {
                        strDat = StringTable.LocalizedText.Get(7718);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6804)) || strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6953)))
                    {
                        strDat = StringTable.LocalizedText.Get(7731);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6856)))
                    {
                        strDat = StringTable.LocalizedText.Get(7746);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6886)))
                    {
                        // This returns the same value that the 7192 and 7809 branches give for
                        // slot seven. A caller cannot infer the selected language from this
                        // result.
                        strDat = StringTable.LocalizedText.Get(7359);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6914)))
                    {
                        strDat = StringTable.LocalizedText.Get(7765);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6942)))
                    {
                        strDat = StringTable.LocalizedText.Get(7784);
                    }
                }
                else if (selectedLang == StringTable.LocalizedText.Get(7809))
                {
                    // Sixth language branch. Slot six reuses 7746 and slot seven reuses 7359, as
                    // in the 7654 branch. The other seven detected entries (7828 to 7954) are
                    // unique to this branch.
                    if (strText.EndsWith(StringTable.LocalizedText.Get(7828)))
                    {
                        strText = StringTable.LocalizedText.Get(6646);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7865)))
                    {
                        strText = StringTable.LocalizedText.Get(6694);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7880)))
                    {
                        strText = StringTable.LocalizedText.Get(6728);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7893)))
                    {
                        strText = StringTable.LocalizedText.Get(6760);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7904)))
                    {
                        strText = StringTable.LocalizedText.Get(6804);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7746)))
                    {
                        // Shared with the 7654 branch: text ending with 7746 becomes shared entry
                        // 6856 in either language.
                        strText = StringTable.LocalizedText.Get(6856);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7359)))
                    {
                        strText = StringTable.LocalizedText.Get(6886);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7937)))
                    {
                        strText = StringTable.LocalizedText.Get(6914);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7954)))
                    {
                        strText = StringTable.LocalizedText.Get(6942);
                    }

                    // Reverse map for the sixth branch, mirroring its detection chain. The shared
                    // slots return 7746 and 7359.
                    if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6646)))
                    {
                        strDat = StringTable.LocalizedText.Get(7828);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6694)))
                    {
                        strDat = StringTable.LocalizedText.Get(7865);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6728)))
                    {
                        strDat = StringTable.LocalizedText.Get(7880);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6760)))
                    {
                        strDat = StringTable.LocalizedText.Get(7893);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6804)) || strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6953)))
                    {
                        // The fifth slot accepts 6804 or 6953 and gives 7904.
                        strDat = StringTable.LocalizedText.Get(7904);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6856)))
                    {
                        strDat = StringTable.LocalizedText.Get(7746);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6886)))
                    {
                        strDat = StringTable.LocalizedText.Get(7359);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6914)))
                    {
                        strDat = StringTable.LocalizedText.Get(7937);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6942)))
                    {
                        strDat = StringTable.LocalizedText.Get(7954);
                    }
                }
                else if (selectedLang == StringTable.LocalizedText.Get(7969))
                {
                    // Seventh language branch, with detected entries 7980 to 8129. Its slot seven
                    // reuses 7609 from the 7408 branch.
                    if (strText.EndsWith(StringTable.LocalizedText.Get(7980)))
                    {
                        strText = StringTable.LocalizedText.Get(6646);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7995)))
                    {
                        strText = StringTable.LocalizedText.Get(6694);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(8026)))
                    {
                        strText = StringTable.LocalizedText.Get(6728);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(8057)))
                    {
                        strText = StringTable.LocalizedText.Get(6760);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(8068)))
                    {
                        strText = StringTable.LocalizedText.Get(6804);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(8095)))
                    {
                        strText = StringTable.LocalizedText.Get(6856);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(7609)))
                    {
                        // Shared with the 7408 branch: an ending of 7609 becomes shared entry 6886
                        // in either language.
                        strText = StringTable.LocalizedText.Get(6886);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(8112)))
                    {
                        strText = StringTable.LocalizedText.Get(6914);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(8129)))
                    {
                        strText = StringTable.LocalizedText.Get(6942);
                    }

                    // Reverse map for the seventh branch, in the same slot order as its detection
                    // chain.
                    if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6646)))
                    {
                        strDat = StringTable.LocalizedText.Get(7980);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6694)))
                    {
                        strDat = StringTable.LocalizedText.Get(7995);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6728)))
                    {
                        strDat = StringTable.LocalizedText.Get(8026);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6760)))
                    {
                        strDat = StringTable.LocalizedText.Get(8057);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6804)) || strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6953)))
                    {
                        strDat = StringTable.LocalizedText.Get(8068);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6856)))
                    {
                        strDat = StringTable.LocalizedText.Get(8095);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6886)))
                    {
                        // This returns 7609, the same result the 7408 branch gives for slot seven.
                        strDat = StringTable.LocalizedText.Get(7609);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6914)))
                    {
                        strDat = StringTable.LocalizedText.Get(8112);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6942)))
                    {
                        strDat = StringTable.LocalizedText.Get(8129);
                    }
                }
                else if (selectedLang == StringTable.LocalizedText.Get(8138))
                {
                    // Last language branch, with detected entries 8153 to 8309. None of them is
                    // reused by another branch. If selectedLang equals none of the eight language
                    // entries, control falls past this branch with strText unchanged.
                    if (strText.EndsWith(StringTable.LocalizedText.Get(8153)))
                    {
                        strText = StringTable.LocalizedText.Get(6646);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(8172)))
                    {
                        strText = StringTable.LocalizedText.Get(6694);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(8191)))
                    {
                        strText = StringTable.LocalizedText.Get(6728);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(8208)))
                    {
                        strText = StringTable.LocalizedText.Get(6760);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(8229)))
                    {
                        strText = StringTable.LocalizedText.Get(6804);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(8248)))
                    {
                        // Slot six. As in every branch, the rewrite discards everything before the
                        // matched ending.
                        strText = StringTable.LocalizedText.Get(6856);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(8273)))
                    {
                        strText = StringTable.LocalizedText.Get(6886);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(8292)))
                    {
                        strText = StringTable.LocalizedText.Get(6914);
                    }
                    else if (strText.EndsWith(StringTable.LocalizedText.Get(8309)))
                    {
                        strText = StringTable.LocalizedText.Get(6942);
                    }

                    // Reverse map for the last branch, mirroring its detection chain slot for
                    // slot.
                    if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6646)))
                    {
                        strDat = StringTable.LocalizedText.Get(8153);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6694)))
                    {
                        strDat = StringTable.LocalizedText.Get(8172);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6728)))
                    {
                        strDat = StringTable.LocalizedText.Get(8191);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6760)))
                    {
                        strDat = StringTable.LocalizedText.Get(8208);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6804)) || strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6953)))
                    {
                        // The fifth slot accepts 6804 or 6953 and gives 8229.
                        strDat = StringTable.LocalizedText.Get(8229);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6856)))
                    {
                        strDat = StringTable.LocalizedText.Get(8248);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6886)))
                    {
                        strDat = StringTable.LocalizedText.Get(8273);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6914)))
                    {
                        strDat = StringTable.LocalizedText.Get(8292);
                    }
                    else if (strText.ToLower().EndsWith(StringTable.LocalizedText.Get(6942)))
                    {
                        strDat = StringTable.LocalizedText.Get(8309);
                    }
                }
                // The result is the selected language's entry for the slot found in the second
                // pass, or the empty string when no branch or slot matched. Any rewrite of strText
                // has already reached the caller through the ref parameter, whatever value is
                // returned.
                return strDat;
            }
        }
}
