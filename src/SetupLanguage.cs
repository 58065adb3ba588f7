/*
 * Localizes the setup wizard's texts into six languages. Each text's English wording is its lookup
 * key into a table whose columns follow the order of the language codes. The active language
 * starts from the Windows UI culture and can be reassigned. Translate picks the column for that
 * language and formats any arguments. TranslateTree walks a WPF logical tree and rewrites
 * TextBlock text and string content, remembering each element's first English text so that a later
 * walk after Current changes can switch languages. Verify checks the table and language detection
 * and throws on a mismatch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace GalviTra.Core.Setup;

/// <summary>
/// Holds only static state: the language list, the active language, the translation table and the
/// per-element memory of English text. Every member reads the same Current value. A change to
/// Current affects the next Translate call and the next TranslateTree walk. Text already on screen
/// stays as it is until the tree is walked again.
/// </summary>
internal static class SetupLanguage
{
    /// <summary>
    /// These are two-letter language codes, which Detect and Translate compare exactly and
    /// case-sensitively. Their order fixes the column order of every row in Rows: index 0 is
    /// English, 1 Hungarian, 2 German, 3 French, 4 Italian and 5 Spanish. Verify requires each row
    /// to have exactly this many entries. Adding a language therefore means appending a code here,
    /// a name in Names and a column at the same index in every row.
    /// </summary>
    public static readonly string[] Codes = ["en", "hu", "de", "fr", "it", "es"];
    /// <summary>
    /// Display names of the languages, listed in the same order as Codes, so Names[1] belongs to
    /// Codes[1]. Verify does not read this array, so its length and order must be kept in step with
    /// Codes by hand.
    /// </summary>
    public static readonly string[] Names = ["English", "Magyar", "Deutsch", "Français", "Italiano", "Español"];
    /// <summary>
    /// The active language code is set when the type is first used, from the Windows UI culture;
    /// for example "de-AT" gives "de". The initializer relies on Codes already being assigned.
    /// Static field initializers run in textual order, so moving this property above Codes would
    /// make Detect work on a null array. The setter accepts any string, and a value not in Codes
    /// makes Translate fall back to the English column.
    /// </summary>
    public static string Current { get; set; } = Detect(System.Globalization.CultureInfo.CurrentUICulture.Name);
    /// <summary>
    /// The translation table has one row per text, with the text in Codes order and the English
    /// wording first. That English entry is the exact key callers pass to Translate, including
    /// spacing, punctuation, the three spaces after each step number and the trailing space of
    /// "Document SHA-256: ". Keys must be unique and no cell may be blank, which Verify enforces.
    /// Where the English text holds a {0} placeholder, each translation needs it too, because the
    /// same arguments are formatted into whichever column is chosen.
    /// </summary>
    private static readonly string[][] Rows =
    [
        ["Copy Core address", "Core-cím másolása", "Core-Adresse kopieren", "Copier l’adresse Core", "Copia indirizzo Core", "Copiar dirección Core"],
        ["Open log", "Napló megnyitása", "Protokoll öffnen", "Ouvrir le journal", "Apri registro", "Abrir registro"],
        ["Open log folder", "Naplómappa megnyitása", "Protokollordner öffnen", "Ouvrir le dossier des journaux", "Apri cartella dei registri", "Abrir carpeta de registros"],
        ["Address copied", "Cím másolva", "Adresse kopiert", "Adresse copiée", "Indirizzo copiato", "Dirección copiada"],
        ["The clipboard is busy. Please try again.", "A vágólap foglalt. Kérjük, próbálja újra.", "Die Zwischenablage ist belegt. Bitte versuchen Sie es erneut.", "Le presse-papiers est occupé. Veuillez réessayer.", "Gli appunti sono occupati. Riprovi.", "El portapapeles está ocupado. Vuelva a intentarlo."],
        ["GalviTra Core Setup", "GalviTra Core telepítő", "GalviTra Core Einrichtung", "Installation de GalviTra Core", "Installazione di GalviTra Core", "Instalación de GalviTra Core"],
        ["Secure on-premise installation", "Biztonságos helyi telepítés", "Sichere lokale Installation", "Installation locale sécurisée", "Installazione locale sicura", "Instalación local segura"],
        ["1   Welcome", "1   Üdvözöljük", "1   Willkommen", "1   Bienvenue", "1   Benvenuto", "1   Bienvenido"],
        ["2   License agreement", "2   Licencszerződés", "2   Lizenzvereinbarung", "2   Contrat de licence", "2   Contratto di licenza", "2   Acuerdo de licencia"],
        ["3   Installation settings", "3   Telepítési beállítások", "3   Installationseinstellungen", "3   Paramètres d’installation", "3   Impostazioni di installazione", "3   Opciones de instalación"],
        ["4   First administrator", "4   Első rendszergazda", "4   Erster Administrator", "4   Premier administrateur", "4   Primo amministratore", "4   Primer administrador"],
        ["5   Review", "5   Áttekintés", "5   Überprüfung", "5   Vérification", "5   Riepilogo", "5   Resumen"],
        ["6   Install", "6   Telepítés", "6   Installation", "6   Installation", "6   Installazione", "6   Instalación"],
        ["Customer data remains on this LAN.", "Az ügyfél adatai a helyi hálózaton maradnak.", "Kundendaten bleiben in diesem LAN.", "Les données du client restent sur ce réseau local.", "I dati del cliente rimangono nella rete locale.", "Los datos del cliente permanecen en esta red local."],
        ["Install GalviTra Core", "GalviTra Core telepítése", "GalviTra Core installieren", "Installer GalviTra Core", "Installazione di GalviTra Core", "Instalar GalviTra Core"],
        ["This wizard installs the local Core service, PostgreSQL 16, TimescaleDB and the security components required by GalviTra.", "A varázsló telepíti a helyi Core szolgáltatást, a PostgreSQL 16-ot, a TimescaleDB-t és a GalviTra biztonsági összetevőit.", "Dieser Assistent installiert den lokalen Core-Dienst, PostgreSQL 16, TimescaleDB und die Sicherheitskomponenten von GalviTra.", "Cet assistant installe le service Core local, PostgreSQL 16, TimescaleDB et les composants de sécurité de GalviTra.", "Questa procedura installa il servizio Core locale, PostgreSQL 16, TimescaleDB e i componenti di sicurezza di GalviTra.", "Este asistente instala el servicio Core local, PostgreSQL 16, TimescaleDB y los componentes de seguridad de GalviTra."],
        ["SYSTEM CHECK", "RENDSZERELLENŐRZÉS", "SYSTEMPRÜFUNG", "VÉRIFICATION DU SYSTÈME", "VERIFICA DEL SISTEMA", "COMPROBACIÓN DEL SISTEMA"],
        ["✓  64-bit Windows detected", "✓  64 bites Windows észlelve", "✓  64-Bit-Windows erkannt", "✓  Windows 64 bits détecté", "✓  Windows a 64 bit rilevato", "✓  Windows de 64 bits detectado"],
        ["GalviTra Core requires 64-bit Windows.", "A GalviTra Core-hoz 64 bites Windows szükséges.", "GalviTra Core benötigt 64-Bit-Windows.", "GalviTra Core nécessite Windows 64 bits.", "GalviTra Core richiede Windows a 64 bit.", "GalviTra Core requiere Windows de 64 bits."],
        ["Unsupported system", "Nem támogatott rendszer", "Nicht unterstütztes System", "Système non pris en charge", "Sistema non supportato", "Sistema no compatible"],
        ["•  TPM 2.0 will be verified before the Core service is activated.", "•  A Core szolgáltatás aktiválása előtt ellenőrizzük a TPM 2.0-t.", "•  TPM 2.0 wird vor der Aktivierung des Core-Dienstes geprüft.", "•  Le TPM 2.0 sera vérifié avant l’activation du service Core.", "•  Il TPM 2.0 verrà verificato prima di attivare il servizio Core.", "•  Se verificará el TPM 2.0 antes de activar el servicio Core."],
        ["•  Administrator approval will be requested only when installation starts.", "•  Rendszergazdai jóváhagyást a telepítés indításakor kérünk.", "•  Die Administratorfreigabe wird beim Start der Installation angefordert.", "•  L’autorisation administrateur sera demandée au début de l’installation.", "•  L’autorizzazione amministratore verrà richiesta all’avvio dell’installazione.", "•  Se solicitará autorización de administrador al iniciar la instalación."],
        ["End-user license agreement", "Végfelhasználói licencszerződés", "Endbenutzer-Lizenzvereinbarung", "Contrat de licence utilisateur final", "Contratto di licenza con l’utente finale", "Acuerdo de licencia de usuario final"],
        ["Read the complete agreement before continuing.", "A folytatás előtt olvassa el a teljes szerződést.", "Lesen Sie die vollständige Vereinbarung, bevor Sie fortfahren.", "Lisez l’intégralité du contrat avant de continuer.", "Legga l’intero contratto prima di continuare.", "Lea el acuerdo completo antes de continuar."],
        ["The agreement is currently available in Hungarian.", "A szerződés jelenleg magyar nyelven érhető el.", "Die Vereinbarung ist derzeit auf Ungarisch verfügbar.", "Le contrat est actuellement disponible en hongrois.", "Il contratto è attualmente disponibile in ungherese.", "El acuerdo está disponible actualmente en húngaro."],
        ["I have read and accept the GalviTra end-user license agreement.", "Elolvastam és elfogadom a GalviTra végfelhasználói licencszerződését.", "Ich habe die GalviTra-Lizenzvereinbarung gelesen und akzeptiere sie.", "J’ai lu et j’accepte le contrat de licence de GalviTra.", "Ho letto e accetto il contratto di licenza di GalviTra.", "He leído y acepto el acuerdo de licencia de GalviTra."],
        ["Installation settings", "Telepítési beállítások", "Installationseinstellungen", "Paramètres d’installation", "Impostazioni di installazione", "Opciones de instalación"],
        ["Choose the installation folder: Setup puts the program, the data and the backups into its Core, Data and Backups folders.", "Válassza ki a telepítési mappát: a telepítő ennek Core, Data és Backups mappájába teszi a programot, az adatokat és a mentéseket.", "Wählen Sie den Installationsordner: Die Einrichtung legt Programm, Daten und Sicherungen in dessen Ordner Core, Data und Backups.", "Choisissez le dossier d’installation : l’installation place le programme, les données et les sauvegardes dans ses dossiers Core, Data et Backups.", "Scelga la cartella di installazione: l’installazione mette il programma, i dati e i backup nelle sue cartelle Core, Data e Backups.", "Elija la carpeta de instalación: la instalación coloca el programa, los datos y las copias de seguridad en sus carpetas Core, Data y Backups."],
        ["Installation folder", "Telepítési mappa", "Installationsordner", "Dossier d’installation", "Cartella di installazione", "Carpeta de instalación"],
        ["Choose a folder, not the root of a drive.", "Mappát válasszon, ne egy meghajtó gyökerét.", "Wählen Sie einen Ordner, nicht das Stammverzeichnis eines Laufwerks.", "Choisissez un dossier, pas la racine d’un lecteur.", "Scelga una cartella, non la radice di un’unità.", "Elija una carpeta, no la raíz de una unidad."],
        ["The installation folder must be new, or hold only GalviTra's folders ({0}).", "A telepítési mappa legyen új, vagy csak a GalviTra mappái legyenek benne ({0}).", "Der Installationsordner muss neu sein oder nur Ordner von GalviTra enthalten ({0}).", "Le dossier d’installation doit être nouveau ou ne contenir que des dossiers de GalviTra ({0}).", "La cartella di installazione deve essere nuova o contenere solo cartelle di GalviTra ({0}).", "La carpeta de instalación debe ser nueva o contener solo carpetas de GalviTra ({0})."],
        ["An earlier installation of GalviTra Core did not finish. Setup completes it in the same folders.", "Egy korábbi GalviTra Core-telepítés nem fejeződött be. A telepítő ugyanezekben a mappákban befejezi.", "Eine frühere Installation von GalviTra Core wurde nicht abgeschlossen. Die Einrichtung schließt sie in denselben Ordnern ab.", "Une installation précédente de GalviTra Core n’a pas abouti. L’installation la termine dans les mêmes dossiers.", "Un’installazione precedente di GalviTra Core non è stata completata. L’installazione la completa nelle stesse cartelle.", "Una instalación anterior de GalviTra Core no terminó. La instalación la completa en las mismas carpetas."],
        ["GalviTra Core is already installed on this computer. It receives its updates automatically, so this setup only installs new Cores.", "Ezen a gépen már telepítve van a GalviTra Core. A frissítéseket automatikusan kapja meg, ez a telepítő csak új Core telepítésére szolgál.", "Auf diesem Computer ist GalviTra Core bereits installiert. Updates erhält es automatisch; diese Einrichtung installiert nur neue Cores.", "GalviTra Core est déjà installé sur cet ordinateur. Il reçoit ses mises à jour automatiquement ; cette installation ne sert qu’aux nouveaux Cores.", "GalviTra Core è già installato su questo computer. Riceve gli aggiornamenti automaticamente; questa installazione serve solo per nuovi Core.", "GalviTra Core ya está instalado en este equipo. Recibe las actualizaciones automáticamente; esta instalación solo sirve para Cores nuevos."],
        ["Already installed", "Már telepítve", "Bereits installiert", "Déjà installé", "Già installato", "Ya instalado"],
        ["Windows treats this network as Public: {0}. Other computers cannot reach GalviTra on it until it is set to Private in Settings, Network & internet.", "A Windows nyilvánosként kezeli ezt a hálózatot: {0}. A többi számítógép addig nem éri el rajta a GalviTrat, amíg a Gépház Hálózat és internet részében magánhálózatra nem állítja.", "Windows behandelt dieses Netzwerk als öffentlich: {0}. Andere Computer erreichen GalviTra darüber erst, wenn es unter Einstellungen, Netzwerk und Internet als privat festgelegt ist.", "Windows considère ce réseau comme public : {0}. Les autres ordinateurs ne peuvent pas joindre GalviTra par ce réseau tant qu’il n’est pas défini comme privé dans Paramètres, Réseau et Internet.", "Windows considera pubblica questa rete: {0}. Gli altri computer non raggiungono GalviTra attraverso di essa finché non viene impostata come privata in Impostazioni, Rete e Internet.", "Windows trata esta red como pública: {0}. Los demás equipos no pueden acceder a GalviTra a través de ella hasta que la configure como privada en Configuración, Red e Internet."],
        ["The Console already has users. Enter the e-mail address and password of one of its active administrators.", "A Console-nak már vannak felhasználói. Az egyik aktív rendszergazdájának e-mail-címét és jelszavát adja meg.", "Die Console hat bereits Benutzer. Geben Sie die E-Mail-Adresse und das Passwort eines ihrer aktiven Administratoren ein.", "La Console a déjà des utilisateurs. Saisissez l’adresse e-mail et le mot de passe de l’un de ses administrateurs actifs.", "La Console ha già degli utenti. Inserisca l’indirizzo e-mail e la password di uno dei suoi amministratori attivi.", "La Console ya tiene usuarios. Introduzca la dirección de correo y la contraseña de uno de sus administradores activos."],
        ["Program and data directories must not contain each other.", "A program- és az adatkönyvtár nem lehet egymásban.", "Programm- und Datenverzeichnis dürfen einander nicht enthalten.", "Les dossiers du programme et des données ne doivent pas se contenir l’un l’autre.", "Le cartelle del programma e dei dati non devono contenersi a vicenda.", "Las carpetas del programa y de los datos no deben contenerse entre sí."],
        ["Program and backup directories must not contain each other.", "A program- és a mentéskönyvtár nem lehet egymásban.", "Programm- und Sicherungsverzeichnis dürfen einander nicht enthalten.", "Les dossiers du programme et des sauvegardes ne doivent pas se contenir l’un l’autre.", "Le cartelle del programma e dei backup non devono contenersi a vicenda.", "Las carpetas del programa y de las copias no deben contenerse entre sí."],
        ["Data and backup directories must differ.", "Az adat- és a mentéskönyvtár nem lehet ugyanaz.", "Daten- und Sicherungsverzeichnis müssen verschieden sein.", "Les dossiers des données et des sauvegardes doivent être différents.", "Le cartelle dei dati e dei backup devono essere diverse.", "Las carpetas de datos y de copias deben ser distintas."],
        ["Program directory", "Programkönyvtár", "Programmverzeichnis", "Dossier du programme", "Cartella del programma", "Carpeta del programa"],
        ["Data directory", "Adatkönyvtár", "Datenverzeichnis", "Dossier des données", "Cartella dei dati", "Carpeta de datos"],
        ["Encrypted backup directory", "Titkosított mentések könyvtára", "Verzeichnis für verschlüsselte Sicherungen", "Dossier des sauvegardes chiffrées", "Cartella dei backup crittografati", "Carpeta de copias cifradas"],
        ["Backup directory", "Mentések könyvtára", "Sicherungsverzeichnis", "Dossier des sauvegardes", "Cartella dei backup", "Carpeta de copias"],
        ["Screenshot retention (days)", "Képernyőképek megőrzése (nap)", "Screenshot-Aufbewahrung (Tage)", "Conservation des captures (jours)", "Conservazione schermate (giorni)", "Conservación de capturas (días)"],
        ["Activity retention (days)", "Tevékenységek megőrzése (nap)", "Aktivitätsaufbewahrung (Tage)", "Conservation des activités (jours)", "Conservazione attività (giorni)", "Conservación de actividad (días)"],
        ["Browse...", "Tallózás…", "Durchsuchen…", "Parcourir…", "Sfoglia…", "Examinar…"],
        ["First administrator", "Első rendszergazda", "Erster Administrator", "Premier administrateur", "Primo amministratore", "Primer administrador"],
        ["Administrator e-mail", "Rendszergazda e-mail-címe", "Administrator-E-Mail", "E-mail administrateur", "E-mail amministratore", "Correo del administrador"],
        ["Password (12 to 200 characters)", "Jelszó (12–200 karakter)", "Passwort (12 bis 200 Zeichen)", "Mot de passe (12 à 200 caractères)", "Password (da 12 a 200 caratteri)", "Contraseña (de 12 a 200 caracteres)"],
        ["Caps Lock is on.", "A Caps Lock be van kapcsolva.", "Die Feststelltaste ist aktiviert.", "La touche Verr. Maj est activée.", "Il Blocco maiuscole è attivo.", "Bloq Mayús está activado."],
        ["Open the Console in the browser", "A Console megnyitása a böngészőben", "Console im Browser öffnen", "Ouvrir la Console dans le navigateur", "Aprire la Console nel browser", "Abrir la Console en el navegador"],
        ["Show password", "Jelszó megjelenítése", "Passwort anzeigen", "Afficher le mot de passe", "Mostrare password", "Mostrar contraseña"],
        ["Password: {0}", "Jelszó: {0}", "Passwort: {0}", "Mot de passe : {0}", "Password: {0}", "Contraseña: {0}"],
        ["Confirmation: {0}", "Megerősítés: {0}", "Bestätigung: {0}", "Confirmation : {0}", "Conferma: {0}", "Confirmación: {0}"],
        ["Confirm password", "Jelszó megerősítése", "Passwort bestätigen", "Confirmer le mot de passe", "Confermare la password", "Confirmar contraseña"],
        ["This account becomes the Console's first administrator. If the Console already has accounts, enter the e-mail address and password of one of its active administrators.", "Ez a fiók lesz a Console első rendszergazdája. Ha a Console-nak már vannak fiókjai, az egyik aktív rendszergazdájának e-mail-címét és jelszavát adja meg.", "Dieses Konto wird der erste Administrator der Console. Wenn die Console bereits Konten hat, geben Sie die E-Mail-Adresse und das Passwort eines ihrer aktiven Administratoren ein.", "Ce compte devient le premier administrateur de la Console. Si la Console a déjà des comptes, saisissez l’adresse e-mail et le mot de passe de l’un de ses administrateurs actifs.", "Questo account diventa il primo amministratore della Console. Se la Console ha già degli account, inserisca l’indirizzo e-mail e la password di uno dei suoi amministratori attivi.", "Esta cuenta será el primer administrador de la Console. Si la Console ya tiene cuentas, introduzca la dirección de correo y la contraseña de uno de sus administradores activos."],
        ["Enter a valid e-mail and matching passwords of 12 to 200 characters.", "Adjon meg érvényes e-mail-címet és egyező, 12–200 karakteres jelszavakat.", "Geben Sie eine gültige E-Mail und übereinstimmende Passwörter mit 12 bis 200 Zeichen ein.", "Saisissez un e-mail valide et deux mots de passe identiques de 12 à 200 caractères.", "Inserisca un’e-mail valida e password identiche da 12 a 200 caratteri.", "Introduzca un correo válido y contraseñas idénticas de 12 a 200 caracteres."],
        ["Ready to install", "Telepítésre kész", "Bereit zur Installation", "Prêt à installer", "Pronto per l’installazione", "Listo para instalar"],
        ["Review the settings below. Windows will request administrator approval when you select Install.", "Ellenőrizze a beállításokat. A Telepítés gombra kattintva a Windows rendszergazdai jóváhagyást kér.", "Prüfen Sie die Einstellungen. Bei Auswahl von Installieren fordert Windows die Administratorfreigabe an.", "Vérifiez les paramètres. Windows demandera l’autorisation administrateur lorsque vous choisirez Installer.", "Verifichi le impostazioni. Windows richiederà l’autorizzazione amministratore alla selezione di Installare.", "Revise las opciones. Windows solicitará autorización de administrador al seleccionar Instalar."],
        ["Screenshot retention", "Képernyőképek megőrzése", "Screenshot-Aufbewahrung", "Conservation des captures", "Conservazione schermate", "Conservación de capturas"],
        ["Activity retention", "Tevékenységek megőrzése", "Aktivitätsaufbewahrung", "Conservation des activités", "Conservazione attività", "Conservación de actividad"],
        ["Installing GalviTra Core", "GalviTra Core telepítése", "GalviTra Core wird installiert", "Installation de GalviTra Core", "Installazione di GalviTra Core", "Instalando GalviTra Core"],
        ["Waiting for administrator approval...", "Várakozás a rendszergazdai jóváhagyásra…", "Warten auf Administratorfreigabe…", "En attente de l’autorisation administrateur…", "In attesa dell’autorizzazione amministratore…", "Esperando autorización de administrador…"],
        ["Cancel", "Mégse", "Abbrechen", "Annuler", "Annulla", "Cancelar"],
        ["Back", "Vissza", "Zurück", "Retour", "Indietro", "Atrás"],
        ["Next", "Tovább", "Weiter", "Suivant", "Avanti", "Siguiente"],
        ["Install", "Telepítés", "Installieren", "Installer", "Installare", "Instalar"],
        ["Close", "Bezárás", "Schließen", "Fermer", "Chiudere", "Cerrar"],
        ["days", "nap", "Tage", "jours", "giorni", "días"],
        ["Document SHA-256: ", "Dokumentum SHA-256: ", "Dokument SHA-256: ", "Document SHA-256 : ", "Documento SHA-256: ", "Documento SHA-256: "],
        ["Invalid settings", "Érvénytelen beállítások", "Ungültige Einstellungen", "Paramètres incorrects", "Impostazioni non valide", "Opciones no válidas"],
        ["Select a retention period from each list.", "Válasszon megőrzési időt mindkét listából.", "Wählen Sie in beiden Listen eine Aufbewahrungsdauer aus.", "Sélectionnez une durée de conservation dans chaque liste.", "Selezioni un periodo di conservazione da ciascun elenco.", "Seleccione un período de conservación en cada lista."],
        ["Every installation directory must be an absolute Windows path.", "Minden telepítési könyvtárnak teljes Windows-elérési útnak kell lennie.", "Jedes Installationsverzeichnis muss ein absoluter Windows-Pfad sein.", "Chaque dossier d’installation doit être un chemin Windows absolu.", "Ogni cartella di installazione deve essere un percorso Windows assoluto.", "Cada carpeta de instalación debe ser una ruta absoluta de Windows."],
        ["Installation is in progress and cannot be cancelled safely at this stage.", "A telepítés folyamatban van, ebben a szakaszban nem szakítható meg biztonságosan.", "Die Installation läuft und kann in dieser Phase nicht sicher abgebrochen werden.", "L’installation est en cours et ne peut pas être annulée à ce stade.", "L’installazione è in corso e non può essere annullata in questa fase.", "La instalación está en curso y no se puede cancelar en esta fase."],
        ["Installation is still running. Wait for it to finish before closing Setup.", "A telepítés még fut. A telepítő bezárása előtt várja meg a befejezést.", "Die Installation läuft noch. Warten Sie vor dem Schließen auf den Abschluss.", "L’installation est toujours en cours. Attendez sa fin avant de fermer l’installateur.", "L’installazione è ancora in corso. Attenda il completamento prima di chiudere.", "La instalación sigue en curso. Espere a que termine antes de cerrar."],
        ["Installation complete", "A telepítés befejeződött", "Installation abgeschlossen", "Installation terminée", "Installazione completata", "Instalación completada"],
        ["Installation did not complete", "A telepítés nem fejeződött be", "Installation nicht abgeschlossen", "Installation non terminée", "Installazione non completata", "Instalación no completada"],
        ["GalviTra Core is ready for local onboarding.", "A GalviTra Core készen áll a helyi kezdeti beállításra.", "GalviTra Core ist für die lokale Ersteinrichtung bereit.", "GalviTra Core est prêt pour la configuration locale initiale.", "GalviTra Core è pronto per la configurazione iniziale locale.", "GalviTra Core está listo para la configuración inicial local."],
        ["No successful installation was recorded.", "Nem történt sikeres telepítés.", "Es wurde keine erfolgreiche Installation registriert.", "Aucune installation réussie n’a été enregistrée.", "Non è stata registrata un’installazione riuscita.", "No se ha registrado una instalación correcta."],
        ["GalviTra Core was installed successfully.", "A GalviTra Core telepítése sikerült.", "GalviTra Core wurde erfolgreich installiert.", "GalviTra Core a été installé avec succès.", "GalviTra Core è stato installato correttamente.", "GalviTra Core se ha instalado correctamente."],
        ["Administrator approval was cancelled.", "A rendszergazdai jóváhagyást megszakították.", "Die Administratorfreigabe wurde abgebrochen.", "L’autorisation administrateur a été annulée.", "L’autorizzazione amministratore è stata annullata.", "Se canceló la autorización de administrador."],
        ["The installer returned an empty result.", "A telepítő üres eredményt adott vissza.", "Der Installer hat ein leeres Ergebnis zurückgegeben.", "L’installateur a renvoyé un résultat vide.", "Il programma di installazione ha restituito un risultato vuoto.", "El instalador devolvió un resultado vacío."],
        ["The elevated installer stopped with exit code {0}.", "Az emelt jogosultságú telepítő leállt. Kilépési kód: {0}.", "Der erhöhte Installer wurde mit Exitcode {0} beendet.", "L’installateur avec privilèges a quitté avec le code {0}.", "Il programma con privilegi elevati è terminato con codice {0}.", "El instalador con privilegios terminó con el código {0}."],
        ["Reading and validating installation settings...", "Telepítési beállítások ellenőrzése…", "Installationseinstellungen werden geprüft…", "Vérification des paramètres d’installation…", "Verifica delle impostazioni di installazione…", "Verificando las opciones de instalación…"],
        ["Extracting the verified Core payload...", "Az ellenőrzött Core-csomag kibontása…", "Das geprüfte Core-Paket wird entpackt…", "Extraction du paquet Core vérifié…", "Estrazione del pacchetto Core verificato…", "Extrayendo el paquete Core verificado…"],
        ["Installing Core, PostgreSQL and TimescaleDB...", "Core, PostgreSQL és TimescaleDB telepítése…", "Core, PostgreSQL und TimescaleDB werden installiert…", "Installation de Core, PostgreSQL et TimescaleDB…", "Installazione di Core, PostgreSQL e TimescaleDB…", "Instalando Core, PostgreSQL y TimescaleDB…"],
        ["Recording the EULA acceptance...", "Az EULA elfogadásának rögzítése…", "Die EULA-Zustimmung wird gespeichert…", "Enregistrement de l’acceptation du contrat…", "Registrazione dell’accettazione del contratto…", "Registrando la aceptación del acuerdo…"],
        ["Installation completed successfully.", "A telepítés sikeresen befejeződött.", "Die Installation wurde erfolgreich abgeschlossen.", "L’installation s’est terminée avec succès.", "L’installazione è stata completata correttamente.", "La instalación se ha completado correctamente."],
        ["Installation failed. See the log for details.", "A telepítés sikertelen. A részletek a naplóban találhatók.", "Installation fehlgeschlagen. Details finden Sie im Protokoll.", "L’installation a échoué. Consultez le journal pour les détails.", "Installazione non riuscita. Consulti il registro per i dettagli.", "La instalación falló. Consulte el registro para obtener detalles."],
        ["Log", "Napló", "Protokoll", "Journal", "Registro", "Registro"],
        ["Uninstall", "Eltávolítás", "Deinstallieren", "Désinstaller", "Disinstallare", "Desinstalar"],
        ["Remove GalviTra Core", "GalviTra Core eltávolítása", "GalviTra Core entfernen", "Désinstaller GalviTra Core", "Rimuovere GalviTra Core", "Eliminar GalviTra Core"],
        ["Installation directories", "Telepítési mappák", "Installationsordner", "Dossiers d’installation", "Cartelle di installazione", "Carpetas de instalación"],
        ["Core, Console, the bundled PostgreSQL services and program files will be removed. The Agent is not removed.", "A Core, a Console, a csomagolt PostgreSQL szolgáltatásai és programfájljai eltávolításra kerülnek. Az Agent nem kerül eltávolításra.", "Core, Console, die mitgelieferten PostgreSQL-Dienste und Programmdateien werden entfernt. Der Agent wird nicht entfernt.", "Core, Console, les services PostgreSQL inclus et les fichiers du programme seront supprimés. L’Agent ne sera pas désinstallé.", "Core, Console, i servizi PostgreSQL inclusi e i file del programma saranno rimossi. L’Agent non sarà rimosso.", "Se eliminarán Core, Console, los servicios PostgreSQL incluidos y los archivos del programa. El Agent no se eliminará."],
        ["No recognized Core installation was found. Nothing will be removed.", "Nem található azonosítható Core-telepítés. Semmi nem kerül eltávolításra.", "Keine erkannte Core-Installation gefunden. Es wird nichts entfernt.", "Aucune installation Core reconnue n’a été trouvée. Rien ne sera supprimé.", "Non è stata trovata un’installazione Core riconosciuta. Non sarà rimosso nulla.", "No se encontró una instalación Core reconocida. No se eliminará nada."],
        ["Existing data or backups were found. They are kept unless deletion is explicitly selected.", "Meglévő adat vagy mentés található. Ezek megmaradnak, ha nem választja ki külön a törlést.", "Vorhandene Daten oder Sicherungen wurden gefunden. Sie bleiben erhalten, sofern Sie die Löschung nicht ausdrücklich auswählen.", "Des données ou sauvegardes existantes ont été trouvées. Elles sont conservées sauf si vous choisissez explicitement leur suppression.", "Sono stati trovati dati o backup esistenti. Saranno conservati, salvo Sua esplicita selezione dell’eliminazione.", "Se encontraron datos o copias de seguridad existentes. Se conservarán salvo que usted seleccione expresamente su eliminación."],
        ["Data and backups are kept by default. Please make a separate backup and save the recovery package before removal.", "Az adatok és a mentések alapértelmezés szerint megmaradnak. Eltávolítás előtt készítsen külön mentést, és őrizze meg a recovery-csomagot.", "Daten und Sicherungen bleiben standardmäßig erhalten. Erstellen Sie vor dem Entfernen eine separate Sicherung und bewahren Sie das Wiederherstellungspaket auf.", "Les données et sauvegardes sont conservées par défaut. Veuillez créer une sauvegarde séparée et conserver le paquet de récupération avant la désinstallation.", "Dati e backup saranno conservati per impostazione predefinita. Crei un backup separato e conservi il pacchetto di ripristino prima della rimozione.", "Los datos y las copias se conservan por defecto. Cree una copia separada y conserve el paquete de recuperación antes de desinstalar."],
        ["Also permanently delete database, settings, licence and backups", "Az adatbázis, beállítások, licenc és mentések végleges törlése is", "Auch Datenbank, Einstellungen, Lizenz und Sicherungen endgültig löschen", "Supprimer également définitivement la base, les paramètres, la licence et les sauvegardes", "Eliminare definitivamente anche database, impostazioni, licenza e backup", "Eliminar también definitivamente la base de datos, opciones, licencia y copias"],
        ["Without a separate backup and its recovery package, deleted data cannot be restored. A backup in these folders is deleted too. This action cannot be undone.", "Külön mentés és a hozzá tartozó recovery-csomag nélkül a törölt adatok nem állíthatók vissza. Az ezekben a mappákban lévő mentés is törlődik. A művelet nem vonható vissza.", "Ohne separate Sicherung und deren Wiederherstellungspaket können gelöschte Daten nicht wiederhergestellt werden. Eine Sicherung in diesen Ordnern wird ebenfalls gelöscht. Diese Aktion ist nicht rückgängig zu machen.", "Sans sauvegarde séparée et son paquet de récupération, les données supprimées ne pourront pas être restaurées. Une sauvegarde dans ces dossiers sera également supprimée. Cette action est irréversible.", "Senza un backup separato e il relativo pacchetto di ripristino, i dati eliminati non potranno essere recuperati. Saranno eliminati anche i backup in queste cartelle. L’azione è irreversibile.", "Sin una copia separada y su paquete de recuperación, los datos eliminados no podrán restaurarse. Las copias en estas carpetas también se eliminarán. Esta acción es irreversible."],
        ["I understand the permanent data loss and confirm deletion", "Tudomásul veszem a végleges adatvesztést, és megerősítem a törlést", "Ich verstehe den endgültigen Datenverlust und bestätige die Löschung", "Je comprends la perte définitive des données et confirme leur suppression", "Sono consapevole della perdita definitiva dei dati e confermo l’eliminazione", "Comprendo la pérdida definitiva de datos y confirmo su eliminación"],
        ["I confirm removal of GalviTra Core from this computer", "Megerősítem a GalviTra Core eltávolítását erről a gépről", "Ich bestätige die Entfernung von GalviTra Core von diesem Computer", "Je confirme la désinstallation de GalviTra Core de cet ordinateur", "Confermo la rimozione di GalviTra Core da questo computer", "Confirmo la desinstalación de GalviTra Core de este equipo"],
        ["Removing GalviTra Core...", "GalviTra Core eltávolítása…", "GalviTra Core wird entfernt…", "Désinstallation de GalviTra Core…", "Rimozione di GalviTra Core…", "Desinstalando GalviTra Core…"],
        ["GalviTra Core and its data were removed.", "A GalviTra Core és az adatai eltávolításra kerültek.", "GalviTra Core und seine Daten wurden entfernt.", "GalviTra Core et ses données ont été supprimés.", "GalviTra Core e i suoi dati sono stati rimossi.", "Se eliminaron GalviTra Core y sus datos."],
        ["GalviTra Core was removed. Data and backups were kept.", "A GalviTra Core eltávolításra került. Az adatok és a mentések megmaradtak.", "GalviTra Core wurde entfernt. Daten und Sicherungen wurden behalten.", "GalviTra Core a été désinstallé. Les données et sauvegardes ont été conservées.", "GalviTra Core è stato rimosso. Dati e backup sono stati conservati.", "Se desinstaló GalviTra Core. Los datos y las copias se conservaron."],
        ["Removal completed with warnings. Please check the log.", "Az eltávolítás figyelmeztetésekkel fejeződött be. Ellenőrizze a naplót.", "Die Entfernung wurde mit Warnungen abgeschlossen. Prüfen Sie das Protokoll.", "La désinstallation s’est terminée avec des avertissements. Veuillez consulter le journal.", "La rimozione è terminata con avvisi. Consulti il registro.", "La desinstalación terminó con advertencias. Consulte el registro."],
        ["Removal did not complete. Please check the log.", "Az eltávolítás nem fejeződött be. Ellenőrizze a naplót.", "Die Entfernung wurde nicht abgeschlossen. Prüfen Sie das Protokoll.", "La désinstallation n’est pas terminée. Veuillez consulter le journal.", "La rimozione non è stata completata. Consulti il registro.", "La desinstalación no se completó. Consulte el registro."]
    ];
    /// <summary>
    /// Maps each element that TranslateTree has rewritten to the English text it held when first
    /// seen. This is needed because after one walk the element shows translated text, which is no
    /// longer a Rows key. For example, a button first showing "Back" becomes "Vissza" in Hungarian,
    /// and only the stored "Back" lets a later German walk produce "Zurück". DependencyObject keeps
    /// reference equality, so each element instance gets its own entry. This class adds entries but
    /// never removes them, so every recorded element stays referenced here.
    /// </summary>
    private static readonly Dictionary<DependencyObject, string> OriginalText = new();

    /// <summary>
    /// Reduces a culture name to its language part and returns it if it is one of Codes, otherwise
    /// "en". The culture must not be null. An empty name, as the invariant culture has, yields
    /// "en".
    /// </summary>
    public static string Detect(string culture)
    {
        // Splits on either a hyphen or an underscore and keeps the first part. The part is
        // lowercased so the exact match against Codes also succeeds for forms like "HU" or
        // "hu_HU". For example, "es-MX" becomes "es" and "zh-Hans-CN" becomes "zh".
        string language = culture.Split('-', '_')[0].ToLowerInvariant();
        // Only the listed languages are accepted. Anything else, such as "ja" from "ja-JP", falls
        // back to English. The region never matters, so "es-MX" and "es-ES" both get the single
        // Spanish column.
        return Codes.Contains(language) ? language : "en";
    }

    /// <summary>
    /// Returns text in the Current language. Text with no matching row comes back unchanged, so
    /// untranslated or dynamic text passes through as given. When arguments are passed, the chosen
    /// string is used as a composite format. Callers must pass the English key, because an already
    /// translated string matches no row.
    /// </summary>
    public static string Translate(string text, params object[] arguments)
    {
        // Searches the rows one by one for the row whose English entry equals text, using ordinary
        // case-sensitive string equality. The table is scanned on every call. Verify's uniqueness
        // check ensures there is at most one row per key.
        string[]? row = Rows.FirstOrDefault(row => row[0] == text);
        // Column index for the active language. IndexOf gives -1 when Current is not in Codes.
        int language = Array.IndexOf(Codes, Current);
        // Math.Max maps that -1 to column 0, so an unknown Current shows English instead of
        // failing on a negative index. For example, with Current "fr" and text "Back", the row is
        // found, IndexOf gives 3 and the result is "Retour".
        string translated = row is null ? text : row[Math.Max(0, language)];
        // Formatting happens only when arguments are passed, so a text containing braces, such as
        // "Password: {0}", is returned literally when none are given. With arguments, every
        // placeholder in the chosen column must refer to one of them, or string.Format throws
        // FormatException. Arguments are formatted with CurrentCulture, not the UI culture, so
        // numbers follow the regional settings. Example: with Current "de" and exit code 5, "The
        // elevated installer stopped with exit code {0}." becomes "Der erhöhte Installer wurde mit
        // Exitcode 5 beendet."
        return arguments.Length == 0 ? translated : string.Format(System.Globalization.CultureInfo.CurrentCulture, translated, arguments);
    }

    /// <summary>The short name every caller uses for <see cref="Translate"/>.</summary>
    public static string T(string text, params object[] arguments) => Translate(text, arguments);

    /// <summary>
    /// Translates root and its logical descendants in place, depth first, reading and filling
    /// OriginalText. It can be called again after Current changes to switch a window that is
    /// already translated, and each call rewrites every matching element. Only the logical tree is
    /// walked, so elements created from control templates are not visited.
    /// </summary>
    public static void TranslateTree(DependencyObject root)
    {
        // An element whose Tag is the exact string "NoTranslate" is skipped together with its
        // whole subtree, because the method returns before recursing. Text under it stays exactly
        // as set, even when it equals a Rows key. A Tag of any other value or type does not match.
        if (root is FrameworkElement { Tag: "NoTranslate" }) return;
        // Empty TextBlocks are skipped and not recorded. A block that code fills later is
        // therefore recorded on the first walk that finds it non-empty.
        if (root is TextBlock block && !string.IsNullOrEmpty(block.Text))
        {
            // Records the English key only the first time this element is seen, and later walks
            // reuse it. As a result, if code later assigns a new English Text to this block, the
            // next walk replaces it with the translation of the first recorded text.
            if (!OriginalText.TryGetValue(root, out string? original)) OriginalText[root] = original = block.Text;
            // For a text with no row, Translate returns it unchanged, so such a block keeps its
            // text but is still recorded.
            block.Text = Translate(original);
        }
        // Covers buttons, check boxes, labels and other content controls, but only when their
        // Content is a plain string. Content that is itself an element is reached through the
        // recursion below instead.
        if (root is ContentControl { Content: string content } control)
        {
            // Same first-seen rule as for TextBlock.
            if (!OriginalText.TryGetValue(root, out string? original)) OriginalText[root] = original = content;
            // For example, with Current "hu" a button whose recorded key is "Next" gets "Tovább".
            // Switching Current to "it" and walking again gives "Avanti" from the same key.
            control.Content = Translate(original);
        }
        // LogicalTreeHelper.GetChildren can also return strings and other plain objects, such as
        // string Content. OfType keeps only DependencyObject children, so each recursive call
        // receives an element. The recursion goes as deep as the logical tree.
        foreach (DependencyObject child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
            TranslateTree(child);
    }

    /// <summary>
    /// Self-check of the table and of language detection. It throws InvalidOperationException at
    /// the first failed rule and returns normally otherwise. It reads only static data and Detect,
    /// so it depends neither on Current nor on any window.
    /// </summary>
    public static void Verify()
    {
        // Fails when a row's column count differs from Codes, when a cell is null, empty or
        // whitespace, or when two rows share an English key. Example: a row added with five
        // entries, or a second "Install" row, makes this throw before Translate could read a
        // missing column or meet an ambiguous key.
        if (Rows.Any(row => row.Length != Codes.Length || row.Any(string.IsNullOrWhiteSpace)) || Rows.Select(row => row[0]).Distinct().Count() != Rows.Length)
            throw new InvalidOperationException("Incomplete or duplicate installer translations.");
        // Checks that Detect keeps the language part of two supported cultures and falls back to
        // English for an unsupported one. A change to the splitting or lowercasing in Detect that
        // breaks any of these three cases makes Verify throw.
        if (Detect("hu-HU") != "hu" || Detect("es-MX") != "es" || Detect("ja-JP") != "en")
            throw new InvalidOperationException("Installer OS-language selection failed.");
        // Scans only column 4, the Italian one, for the listed informal pronouns and imperatives.
        // The \b boundaries make them match only as whole words, in any letter case. Formal forms
        // pass because the boundary stops partial matches: "Impostazioni" does not match Imposta
        // and "Legga" does not match Leggi, while a cell containing "Seleziona" would throw. The
        // index 4 must change if Italian moves within Codes.
        if (Rows.Any(row => Regex.IsMatch(row[4], @"\b(tuo|tua|tuoi|tue|Leggi|Scegli|Inserisci|Seleziona|Attendi|Consulta|Imposta)\b", RegexOptions.IgnoreCase)))
            throw new InvalidOperationException("Installer Italian translations must use formal address.");
    }
}
