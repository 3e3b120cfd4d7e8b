/*
 * Decodes status replies from a fiscal printer into Polish log messages on the main form. Three
 * methods handle three reply formats: a string of eight digit characters, a tab-separated reply
 * that starts with a keyword, and an array of fields whose first entry carries a tag. Each message
 * is stamped with the current local time as text and passed to the form's AddLog. CheckLog2 also
 * writes to a file through the static AddLogDoPliku, may show message boxes, updates VAT rates and
 * the header button, and records errors through ErrorsDB. The form given to the constructor is the
 * only shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RSV232
{
    /// <summary>
    /// No state is kept between calls besides the form, so each method parses its reply on its own
    /// and the calls can come in any order.
    /// </summary>
    class FiscalPrinterLogger
    {
        /// <summary>
        /// This form receives every message. Only the constructor sets it, and the methods call it
        /// with no null check, so an instance must be built with a form.
        /// </summary>
        Form1 target;
        /*
         * Metoda CheckLog tworzy tablice int o długości pobranej tablicy char, na której następnie przeprowadzana jest operacja
         * uzyskania wartości int (digit) każdego znaku tablicy. Odczytuje znaki od ostatniego do pierwszego i zapisuje je w tablicy
         * intarray. Po sprawdzeniu czy długość tablicy wynosi 8 (poprawna liczba odczytanych wartości z b. RS232 typu logowanie)
         * przeprowadzane jest wyświadczenie dla poszczególnych wartości, który przekazuje widomości użytkownikowi uzywajac metody
         * AddLog w klasie Form1
         * 
         */
        public void CheckLog(char[] chararray)
        {
            int[] intarray = new int[chararray.Length];
           
             // Non-digit characters give -1 from GetNumericValue.
             for (int i = chararray.Length - 1; i >= 0; i--)
             {
               
                 
                        intarray[i] = (int)char.GetNumericValue(chararray[i]);
                 
             }
            // Only a reply of exactly eight characters is decoded; any other length returns
            // without logging anything. Indexes 0 to 3 pick the message group, indexes 5 to 7
            // carry flags, and index 4 is never read.
            if(intarray.Length==8)
            {
                Console.WriteLine("testsetts" + intarray[1].ToString());
                // One timestamp, formatted in the current culture, is shared by every message from
                // this call.
                String data = Convert.ToString(DateTime.Now);

                // For "01110010" the group is general state. Index 7 is 0, index 6 is 1 and index
                // 5 is 0, so the messages logged are driver loaded, no paper and offline, in that
                // order. A flag that is neither 0 nor 1, such as -1 from a non-digit, logs
                // nothing.
                if (intarray[0]==0&&intarray[1]==1&&intarray[2]==1&&intarray[3]==1)
                {
                    //description - description of general printer state
                    if (intarray[7] == 0)
                    {
                        target.AddLog(data, "Sterownik drukarki został pomyślnie załadowany");
                       
                    }
                    if (intarray[7] == 1)
                    {
                        target.AddLog(data, "Błąd mechanizmu lub sterownika drukarki!");
                     
                    }
                    if(intarray[6]==1)
                    {
                        target.AddLog(data, "Brak papieru w drukarce!");
                      
                    }
                    if (intarray[6] == 0)
                    {
                        target.AddLog(data, "Zainstalowano papier w drukarce");
                       
                    }
                    if (intarray[5] == 1)
                    {
                        target.AddLog(data, "Drukarka jest w trybie online");
                        
                    }
                    if (intarray[5] == 0)
                    {
                        target.AddLog(data, "Drukarka jest w trybie offline");
                        
                    }

                }
                else if (intarray[0] == 0 && intarray[1] == 1 && intarray[2] == 1 && intarray[3] == 0)
                {
                    //description - last error
                    if (intarray[5] == 0)
                    {
                        // In the last-error group, index 5 gives the outcome: 0 means the last
                        // sequence failed and 1 means it succeeded.
                        target.AddLog(data, "Wystąpił błąd podczas ostatniej sekwencji");
                    }
                    if(intarray[5]==1)
                    {
                        target.AddLog(data, "Sekwencja wykonana poprawnie");
                    }
                    
                }
                    
            }
        }
        public void CheckLogPosnet(String text)
        {
            // The first and last characters of the reply are dropped. A reply shorter than two
            // characters makes Substring throw, and nothing in this method catches it.
            text = text.Substring(1, text.Length - 2);
            text = text.Replace('\t',' ');
            // Tabs become spaces so that a single split separates every field.
            string[] pola = text.Split(' ');

            // The first field is the keyword and stays whole. Every later field loses its first
            // two characters, so "xy3" becomes "3", and a field shorter than two characters
            // throws.
            for (int i = 0; i < pola.Length; i++)
            {
                if (i == 0) { 
                   
                }
                else
                    pola[i] = pola[i].Substring(2);
                
                
            }
            String data = Convert.ToString(DateTime.Now);

            // The sdev branch reads fields 1 to 4, so the reply needs at least five fields. A
            // value other than those listed logs nothing for that field.
            if (pola[0]=="sdev")
            {
                if (pola[1] == "0")
                    target.AddLog(data, "Status urządzenia: w gotowości.");
                if(pola[1]=="1")
                    target.AddLog(data, "Status urządzenia: w menu.");
                if(pola[1]=="2")
                    target.AddLog(data, "Status urządzenia: oczekiwanie na klawisz.");
                if(pola[1]=="3")
                    target.AddLog(data, "Status urządzenia: oczekiwanie na reakcję użytkownika (błąd).");
                if (pola[2] == "T")
                    target.AddLog(data, "Ładowarka podłączona.");
                if (pola[2] == "N")
                    target.AddLog(data, "Ładowarka niepodłączona.");
                if (pola[3] == "T")
                    target.AddLog(data, "Kolejka rozkazów pusta.");
                if (pola[3] == "N")
                    target.AddLog(data, "Kolejka rozkazów nie jest pusta.");
                if (pola[4] == "T")
                    target.AddLog(data, "Kończy się papier.");
                if (pola[4] == "N")
                    target.AddLog(data, "Papier załadowany.");
                    
            }
            else if (pola[0] == "ERR")
            {
                target.AddLog(data, "Wystąpił błąd podczas ostatniej sekwencji");
            }
            else
            {
                // Any keyword other than sdev or ERR is logged as a successful sequence.
                target.AddLog(data, "Sekwencja wykonana poprawnie");
            }
       }
        
        /// <summary>
        /// Returns true only when the totals are zero. Every other path returns false, including an
        /// exception.
        /// </summary>
        public Boolean CheckLog2(String[] pola)
        {
            
            string str=pola[0];
            String data = Convert.ToString(DateTime.Now);
            try
            {
                Console.WriteLine("\nWynik zwrócony z drukarki: " + str);

                // Only the first 10 characters are searched; a shorter reply throws and ends in
                // the catch, which logs it, with false.
                str = str.Substring(0, 10);
                // The tags are tried in this order, and only the first one found in the ten
                // characters is handled.
                if (str.Contains("P50#X"))
                {
                    // pola[1] carries the totals flag: "1" means zero totals, "0" means
                    // receipts exist since the last daily report. Any other value falls through to
                    // false without a message.
                    if (pola[1].Equals("1"))
                    {
                        target.AddLog(data,"Totalizery są zerowe");
                        Form1.AddLogDoPliku(data, "Totalizery są zerowe");
                        System.Windows.Forms.MessageBox.Show("Totalizery są zerowe (brak wydrukowanych paragonów od ostatniego raportu dobowego), można zmienić nagłówek lub stawki PTU", "Totalizery", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                        // The form's HeaderButton gets true here and false in the next branch,
                        // which matches whether the message allows header or VAT changes.
                        target.HeaderButton(true);
                        return true;
                    }
                    else if (pola[1].Equals("0"))
                    {
                        target.AddLog(data,"Istnieją nowe paragony od ostatniego raportu");
                        Form1.AddLogDoPliku(data, "Istnieją nowe paragony od ostatniego raportu");
                        System.Windows.Forms.MessageBox.Show("Istnieją nowe paragony od ostatniego raportu. Aby zmienić nagłówek lub stawki PTU należy najpierw wydrukować raport dobowy", "Totalizery", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                        target.HeaderButton(false);
                        return false;
                    }
                }
                else if(str.Contains("3#X") || str.Contains("2#X"))
                {
                    // Fields 1 to 3 are shown as rates A to C, so pola needs at least four
                    // entries. The whole array, tagged field included, goes to SetDefVat.
                    target.AddLog(data,"stawka A:" + pola[1] + " stawka B:" + pola[2] + " stawka C:" + pola[3]);
                    Form1.AddLogDoPliku(data,"stawka A:" + pola[1] + " stawka B:" + pola[2] + " stawka C:" + pola[3]);
                    target.SetDefVat(pola);
                }
                else if (str.Contains("#Z"))
                {
                    // The position of '#' sets the width of the error code. With '#' at index 3,
                    // the code is the one character at index 2; otherwise it is the two characters
                    // at indexes 2 and 3. The sequence id is the two characters starting four from
                    // the end, so for a 12-character reply that is indexes 8 and 9.
                    if(pola[0].Substring(3,1).Contains("#"))
                    {
                        // A code of "0" is logged as success. Any other code is logged, written to
                        // the file and passed to ErrorsDB.Error together with the sequence id.
                        if (pola[0].Substring(2, 1) == "0")
                        {
                            target.AddLog(data,"Sekwencja wykonana poprawnie");
                        }
                        else
                        {
                            target.AddLog(data, "Numer ostatniego błędu: " + pola[0].Substring(2, 1) + " Dla sekwencji: " + pola[0].Substring(pola[0].Length - 4, 2) + Environment.NewLine);
                            Form1.AddLogDoPliku(data,"Numer ostatniego błędu: " + pola[0].Substring(2, 1) + " Dla sekwencji: " + pola[0].Substring(pola[0].Length - 4, 2) + Environment.NewLine);
                            ErrorsDB db = new ErrorsDB();
                            db.Error(pola[0].Substring(2, 1), pola[0].Substring(pola[0].Length - 4, 2));
                        }
                    }
                    else
                    {
                        if (pola[0].Substring(2, 2) == "0")
                        {
                            target.AddLog(data, "Sekwencja wykonana poprawnie");
                        }
                        else
                        {
                            target.AddLog(data, "Numer ostatniego błędu: " + pola[0].Substring(2, 2) + " Dla sekwencji: " + pola[0].Substring(pola[0].Length - 4, 2) + Environment.NewLine);
                            Form1.AddLogDoPliku(data,"Numer ostatniego błędu: " + pola[0].Substring(2, 2) + " Dla sekwencji: " + pola[0].Substring(pola[0].Length - 4, 2) + Environment.NewLine);
                            ErrorsDB db = new ErrorsDB();
                            db.Error(pola[0].Substring(2, 2), pola[0].Substring(pola[0].Length - 4, 2));
                        }
                    }
                   
                }
                else if(str.Contains("#R"))
                {
                    // A #R reply only confirms the connection: nothing is logged, and the method
                    // returns false.
                    System.Windows.Forms.MessageBox.Show("Połączono poprawnie do drukarki.", "Połączenie z drukarką fiskalną", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                }
                else if(str.Contains("vatget"))
                {
                    // The vatget reply is split on tabs, and fields 1 to 7 lose every occurrence
                    // of their prefixes va to vg, so "va23" becomes "23". Fewer than eight fields
                    // makes the indexing throw, which ends in the catch.
                    string[] str2 = pola[0].Split('\t');
                    string[] prefiksy = new string[7] { "va", "vb", "vc", "vd", "ve", "vf", "vg" };

                    for (int i = 0; i < prefiksy.Length; i++)
                    {
                        str2[i + 1] = str2[i + 1].Replace(prefiksy[i], "");
                    }
                    // Here the array passed on is the tab-split reply, not pola, so its entry 0 is
                    // the first tab field.
                    target.SetDefVat(str2);
                }
            }
            catch(Exception ex)
            {
                // Failures go only to the file, not to the form, and control falls through to
                // return false.
                Form1.AddLogDoPliku(data, "Nieczytelna odpowiedź drukarki: " + pola[0] + " " + ex.Message);
            }
            
            return false;
        }
        public FiscalPrinterLogger(Form1 formularz) //konstruktor przyjmujący jako parametr główny formularz i przekazująca zwrotnie klasie Form1 działania
        {
            target = formularz;
        }
    }
}
