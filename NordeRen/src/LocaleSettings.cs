/*
 * Turns UI Text labels into localized strings and supplies a fixed fallback table for screens that
 * show before the full locale exists. LocaleString treats a label's authored text as a lookup key
 * and replaces it once through VLocale.Instance.Text. LocaleMultiString keeps the authored key,
 * looks it up, splits the result on '|' and shows one randomly chosen segment at Start and again
 * on each later enable. OfflineLocale returns a string by position from a per-language array,
 * picking the language from the stored LANG preference or, if none is stored, from the device's
 * system language.
 */
namespace NordeRen {
	using UnityEngine;
	using static TypeDefs.General.Locale;
	using UnityEngine.UI;
	using System.Collections.Generic;

	/// <summary>
	/// RequireComponent makes Unity add a Text next to this component when it is added in the
	/// editor, so the GetComponent call in Start is expected to find one.
	/// </summary>
	[RequireComponent(typeof(Text))]
	public class LocaleString : MonoBehaviour {
		public LocaleString() { }

		// Use this for initialization
		void Start () {
			// The label's text as authored in the scene or prefab is the key handed to VLocale,
			// not display text.
			Text text = gameObject.GetComponent<Text>();
			
			// Blank labels are skipped, so no lookup is made with an empty key.
			if (text != null && text.text != null && text.text.Length > 0) {
				// The result is written without an empty check, unlike LocaleMultiString, and
				// since Start runs once the label is translated a single time for the component's
				// life, even across disable and enable.
				text.text = VLocale.Instance.Text(text.text);
			}
		}
	}

	[RequireComponent(typeof(Text))]
	public class LocaleMultiString : MonoBehaviour {

		/// <summary>
		/// Cached in Start; it stays null until then, which is what makes the first OnEnable call a
		/// no-op.
		/// </summary>
		Text _textLabel;
		/// <summary>
		/// Untranslated key, kept apart from the label because the label is overwritten with a
		/// chosen segment.
		/// </summary>
		string _sid;

		public LocaleMultiString() { }

		// Use this for initialization
		void Start () {			
			// Cached so that later OnEnable calls can reach the label without looking it up again.
			_textLabel = gameObject.GetComponent<Text>();			
		
			// The key is captured once; later calls use it even after the label shows translated
			// text.
			_sid = _textLabel.text;

			// First visible pick; because the OnEnable call that came before Start did nothing,
			// the label keeps its raw key text until this line runs.
			SetRndText ();
		}

		/// <summary>
		/// OnEnable runs before Start on first enable, when _textLabel is still null, so that first
		/// call does nothing.
		/// </summary>
		void OnEnable(){
			// On each enable after Start a new random segment is chosen, so a label with several
			// variants may change every time its object is shown again.
			SetRndText ();
		}

		void SetRndText () {	
			// The guard looks at the label's current text, not at _sid. If a chosen segment is
			// empty, as the middle of "a||b" would be, the label becomes empty and every later
			// call stops here.
			if (_textLabel != null && _textLabel.text != null && _textLabel.text.Length > 0) {
				// Lookup always uses the stored key, because after the first pick the label holds
				// a translated segment that is not itself a key.
				string text = VLocale.Instance.Text(_sid);

				// A null or empty translation leaves whatever the label already shows.
				if (!string.IsNullOrEmpty(text)){
					// Example: "Hi|Hello|Hey" splits into three segments, and Random.Range(0, 3)
					// below returns 0, 1 or 2, so each variant can be shown.
					string[] splitted = text.Split('|');
					// A single segment, with no '|', is shown as is.
					if (splitted != null && splitted.Length > 1){
						int length = splitted.Length;
						// Integer Random.Range excludes the max, so rnd is always a valid index.
						int rnd = Random.Range(0, length);
						if (rnd >= 0 && rnd < splitted.Length){
							_textLabel.text = splitted[rnd];
						}
					} else {
						// Reached when the translation has no '|', giving one segment, so the full
						// string is shown.
						_textLabel.text = text;
					}
				}
			}
		}
	}

	/// <summary>
	/// Hard-coded texts for screens that show before the full locale is available.
	/// </summary>
	public class OfflineLocale {

		/// <summary>
		/// Every array must keep the same order and length, 13 entries, since callers index by
		/// position; some TH entries remain in English.
		/// </summary>
		public static Dictionary<Lang, string[]> IDs = new Dictionary<Lang, string[]>() {
			//EN
			{ Lang.EN, new string[] {"Loading", "Please wait", "The game is under maintenance. Please, check back later :)", "Close", "Stable internet connection is required ",
									"Permission required",
									"To start the game, you must give access to your device's memory to save your profile and shop data. The app will NOT see your personal data, contacts or any other data. You won't be able to play if the app doesn't have access to device memory.",
									"Continue", "Access error", "To switch it on, go to App Settings - Permissions.", "Settings", "Cancel", "Retry"}}, 
			//RU
			{ Lang.RU, new string[] {"Загрузка", "Пожалуйста, подождите", "Ведутся технические работы. Пожалуйста, попробуйте позже :)", "Выйти", "Требуется стабильное соединение с интернетом",
									"Требуется разрешение",
									"Для старта игры необходимо разрешить доступ к памяти устройства для сохранения вашего прогресса и настроек игры. Приложение НЕ получает доступ к вашим личным данным, контактам или другим материалам. ",
									"Продолжить", "Ошибка доступа", "Для этого перейдите в настройки приложения - Разрешения.", "Настройки", "Отменить", "Повторить"}}, 
			//DE
			{ Lang.DE, new string[] {"Wird geladen", "Bitte warten", "Das Spiel wird gewartet. Bitte schau später wieder vorbei :)", "Schließen", "Du benötigst eine stabile Internetverbindung",
									"Berechtigung erforderlich",
									"Um das Spiel zu starten, muss der Zugriff auf den Gerätespeicher gewährt werden, damit deine Profil- und Shopdaten gespeichert werden können. Die App wird deine persönlichen Daten, Kontakte oder andere Daten NICHT lesen. Ohne Zugriff der App auf den Gerätespeicher wirst du nicht spielen können.",
									"Weiter", "Zugriffsfehler", "Unter App-Einstellungen -> Berechtigungen können Sie der App den Zugriff auf ihren Gerätespeicher erlauben.", "EINSTELLUNGEN", "ABBRECHEN", "Erneut versuchen"}}, 
			//ES
			{ Lang.ES_EU, new string[] {"Cargando", "Espera", "El juego está en mantenimiento. Vuelve más tarde. :)", "Cerrar", "Necesitas una conexión estable a Internet.",
									"Permiso requerido",
									"Para iniciar el juego, debes conceder acceso a la memoria de tu dispositivo para guardar los datos de tu perfil y de la tienda. La aplicación NO verá tus datos personales, contactos ni ningún otro dato. No podrás jugar si la aplicación no tiene acceso a la memoria del dispositivo.",
									"Continuar", "Error de acceso", "Puedes hacerlo en Ajustes - Permisos.", "AJUSTES", "CANCELAR", "Reintentar"}}, 
			//ES-419
			{ Lang.ES_LATAM, new string[] {"Cargando", "Por favor, espera.", "El juego está en mantenimiento. Regresa más adelante. :)", "Cerrar", "Necesitas una conexión estable a Internet.",
									"Permiso requerido",
									"Para iniciar el juego, debes permitir acceso a la memoria de tu dispositivo para guardar los datos de tu perfil y de la tienda. La aplicación NO verá tus datos personales, contactos ni ningún otro dato. No podrás jugar si la aplicación no tiene acceso a la memoria del dispositivo.",
									"Continuar", "Error de acceso", "Puedes hacerlo en Ajustes - Permisos.", "CONFIGURACIÓN", "CANCELAR", "Reintentar"}}, 
			//FR
			{ Lang.FR, new string[] {"Chargement", "Veuillez patienter", "Le jeu est en maintenance. Revenez plus tard :)", "Fermer", "Une connexion Internet stable est nécessaire",
									"Autorisation requise",
									"Pour démarrer le jeu, vous devez autoriser l'accès à la mémoire de votre appareil afin d'enregistrer votre profil et les données de la boutique. L'application n'aura PAS accès à vos informations personnelles, contacts et autres données. Si l'application n'a pas accès à la mémoire de votre appareil, vous ne serez pas en mesure de jouer.",
									"Continuer", "Erreur d'accès", "Pour l'activer, rendez-vous dans Paramètres - Autorisations.", "PARAMÈTRES", "ANNULER", "Réessayer"}}, 
			//PL
			{ Lang.PL, new string[] {"Wczytywanie", "Proszę czekać", "Trwają prace konserwacyjne. Wróć później :)", "Zamknij", "Wymagane stabilne połączenie z internetem",
									"Wymagane zezwolenie",
									"Aby rozpocząć grę, musisz zezwolić na dostęp do pamięci urządzenia w celu zapisania Twojego profilu i danych sklepu. Aplikacja NIE uzyska dostępu do Twoich danych osobowych, kontaktów ani żadnych innych danych. Bez dostępu do pamięci urządzenia nie ma możliwości grania.",
									"Kontynuuj", "Błąd dostępu", "Żeby go włączyć, wejdź w Ustawienia aplikacji - uprawnienia.", "USTAWIENIA", "ANULUJ", "Spróbuj ponownie"}}, 
			//PT
			{ Lang.PT_EU, new string[] {"A carregar", "Aguarda", "O jogo está em manutenção. Volta mais tarde. :)", "Fechar", "É necessária uma ligação à Internet estável.",
									"É necessária autorização",
									"Para iniciar o jogo, deve conceder acesso à memória do dispositivo para guardar os seus dados de perfil e de compra. A aplicação NÃO verá os seus dados pessoais, contactos nem outros dados. Não poderá jogar se a aplicação não tiver acesso à memória do dispositivo.",
									"Continuar", "Erro de acesso", "Para ativar, vai a Definições de Aplicações - Permissões.", "CONFIGURAÇÕES", "CANCELAR", "Tentar novamente"}}, 
			//PT-BR
			{ Lang.PT_BR, new string[] {"Carregando", "Aguarde", "O jogo está em manutenção. Verifique de novo mais tarde. :)", "Fechar", "É necessária uma conexão estável à Internet.",
									"É necessária permissão",
									"Para iniciar o jogo, você deve conceder acesso à memória do dispositivo para salvar seus dados de perfil e de compra. O aplicativo NÃO verá seus dados pessoais, contatos nem outros dados. Você não poderá jogar se o aplicativo não tiver acesso à memória do dispositivo.",
									"Continuar", "Erro de acesso", "Para autorizar, vá até Configurações de Aplicativo - Permissões.", "CONFIGURAÇÕES", "CANCELAR", "Repetir"}}, 
			//MS
			{ Lang.MS, new string[] {"Memuatkan", "Sila tunggu", "Permainan sedang diselenggarakan. Sila semak kemudian nanti :)", "Tutup", "Sambungan internet yang stabil diperlukan",
									"Kebenaran diperlukan",
									"Untuk memulakan permainan, anda mesti memberi akses kepada memori peranti anda untuk menyimpan profil dan data kedai anda. Aplikasi TIDAK akan membaca data peribadi, kenalan atau sebarang data anda yang lain. Anda tidak akan dapat bermain jika aplikasi tidak mempunyai akses ke memori peranti.",
									"Teruskan", "Ralat akses", "Untuk menghidupkannya, pergi ke Tetapan Aplikasi - Kebenaran.", "TETAPAN", "BATAL", "Cuba semula"}}, 
			//VN
			{ Lang.VI, new string[] {"Đang tải", "Vui lòng chờ", "Game hiện đang được bảo trì. Vui lòng kiểm tra lại sau :)", "Đóng", "Cần có kết nối internet ổn định",
									"Cần có quyền",
									"Để bắt đầu trò chơi, bạn phải trao quyền truy cập bộ nhớ thiết bị của bạn để lưu hồ sơ và dữ liệu cửa hàng. Ứng dụng sẽ KHÔNG xem dữ liệu cá nhân, danh bạ hoặc bất kỳ dữ liệu nào khác. Bạn sẽ không thể chơi nếu ứng dụng không có quyền truy cập bộ nhớ thiết bị.",
									"Tiếp tục", "Lỗi truy cập", "Để cho phép sự truy cập này, vào phần Cài đặt - Quyền truy cập.", "TÙY CHỈNH", "HỦY", "Thử lại"}}, 
			//TH
			{ Lang.TH, new string[] {"กำลังโหลด", "โปรดรอ", "เกมกำลังอยู่ในระหว่างการปรับปรุง โปรดกลับมาใหม่ภายหลัง :)", "ปิด", "ต้องมีการเชื่อมต่อที่เสถียร",
									"Permission required",
									"To start the game, you must give access to your device's memory to save your profile and shop data. The app will NOT see your personal data, contacts or any other data. You won't be able to play if the app doesn't have access to device memory.",
									"Continue", "ข้อผิดพลาดในการเข้าถึง", "To switch it on, go to App Settings - Permissions.", "การตั้งค่า", "ยกเลิก", "ลองอีกครั้ง"}}, 
			//ZH-Hans
			{ Lang.ZH_S, new string[] {"正在载入", "请稍候", "游戏正在维护中。请稍后回来：）", "关闭", "需要稳定的网络连接",
									"需要权限",
									"要开始游戏，你必须允许访问你的设备内存和保存你的个人资料和购物数据。应用不会看到你的个人数据、联系方式或任何其它数据。如果应用不能访问设备内存的话，你不能玩耍。",
									"继续", "访问出错", "若本应用无权访问设备的内存，您将无法进行游戏。请前往“应用设置”->“权限”界面进行授权。", "背景", "取消", "重试"}}, 
			//ID
			{ Lang.ID, new string[] {"Memuat", "Harap tunggu", "Permainan sedang menjalani pemeliharaan. Harap datang lagi nanti :)", "Tutup", "Membutuhkan sambungan internet stabil",
									"Perlu izin",
									"Untuk memulai game, Anda harus memberikan akses ke memori perangkat untuk menyimpan profil dan membeli data. Aplikasi TIDAK akan melihat data pribadi, kontak, atau data Anda lainnya. Anda tidak akan dapat bermain jika aplikasi tidak memiliki akses ke memori perangkat.",
									"Lanjutkan", "Kesalahan akses", "Untuk menyalakannya, tuju Pengaturan Aplikasi - Izin.", "PENGATURAN", "BATAL", "Coba lagi"}}, 
			//KO
			{ Lang.KO, new string[] {"불러오는중입니다", "잠시만기다려주십시오", "현재점검중입니다.나중에다시확인해주십시오", "닫기", "안정적인인터넷연결이필요합니다.",
									"권한 필요",
									"게임을 시작하려면 프로필과 상점 데이터를 저장하기 위해 장치에 접근할 권한을 주어야 합니다. 앱은 개인정보, 연락처 및 어떠한 다른 정보에도 접근하지 않습니다. 앱의 장치 메모리에의 접근이 허용되지 않으면 플레이할 수 없습니다.",
									"계속", "접속 오류", "접근을허용하려면앱설정으로들어가서허용으로설정해주십시오.", "설정", "취소", "다시 시도"}}, 
			//JA
			{ Lang.JA, new string[] {"ロード中", "お待ちください", "ゲームのメンテナンス中です。後でもう一度お試しください。", "閉じる", "安定したインターネット接続が必要です。",
									"許可が必要です",
									"ゲームを開始するには、プロフィールとショップデータを保存するためにデバイスのメモリーへのアクセスを許可してください。アプリはあなたの個人データ、連絡先、その他のデータにアクセスすることはできません。アプリにデバイスのメモリーへのアクセスを許可しない限りゲームをプレイできません。",
									"続行", "アクセスエラー", "アプリがデバイスメモリにアクセスできない場合はプレイできません。許可するには、「アプリの設定」―「許可」を開いてください。", "設定", "キャンセル", "再試行する"}}, 
			//IT
			{ Lang.IT, new string[] {"Caricamento", "Attendi", "Il gioco è in manutenzione. Riprova più tardi :)", "Chiudi", "È richiesta una connessione internet stabile",
									"Autorizzazione richiesta",
									"Per avviare il gioco, è necessario consentire l'accesso alla memoria del dispositivo per salvare i dati relativi al tuo profilo e agli acquisti. L'app NON avrà accesso ai tuoi dati personali, contatti o altre informazioni. Non è possibile giocare se l'app non dispone di accesso alla memoria del dispositivo.",
									"Continua", "Errore di accesso", "Per attivare l'autorizzazione, accedi a Impostazioni app - Autorizzazioni.", "IMPOSTAZIONI", "ANNULLA", "Riprova"}}, 
			//TR
			{ Lang.TR, new string[] {"Yükleniyor", "Lütfen bekle", "Oyun şu anda bakım için kapalı. Lütfen daha sonra tekrar dene :)", "Kapat", "Sabit internet bağlantısı gereklidir.",
									"İzin gerekli",
									"Oyunu başlatmak için, profilinin ve alışveriş verilerinin kaydedilebilmesi için cihazının belleğine erişim izni vermelisin. Uygulama kişisel verilerini, kişilerini veya diğer verileri görmez. Uygulama cihazın belleğine erişemezse oyunu oynayamazsın.",
									"Devam et", "Erişim Hatası", "İzin vermek için bu uygulamanın Ayarlar -- İzinler ekranına git.", "AYARLAR", "İPTAL", "Tekrar dene"}}, 
			//ZH
			{ Lang.ZH_T, new string[] {"載入中", "請稍候", "遊戲正在維護中。請稍後再回來：）", "關閉", "必需擁有穩定的網路連線",
									"需要授權",
									"要開始遊戲，你必需先授權使用裝置的記憶體來儲存你的檔案和商店數據。這個應用程式「不會」查看你的個人數據、聯絡人或是其他數據。若應用程式無法存取你的裝置記憶體，你將無法進行遊戲。",
									"繼續", "存取發生錯誤", "如果應用程式沒有裝置記憶體存取權限，您無法玩遊戲。要啟用，前往應用程式的設定-授權。", "設置", "取消", "重試"}}, 

		};

		/// <summary>
		/// Throws if the stored language has no entry here or index is outside 0..12.
		/// </summary>
		public static string GetText(int index){
			// This default is overwritten on both branches below.
			Lang currentLanguage = Lang.EN;

			// Reads the same key as Constants.PersistenceKeys.LANG, stored as the Lang enum's int
			// value.
			if (!PlayerPrefs.HasKey("LANG")){
				// With no stored preference the language comes from the device each time; the
				// result is not saved back, so every call repeats this mapping.
				currentLanguage = FindLanguageBySystemLanguage();
			} else {
				// The stored int is cast without a range check, so any number becomes a Lang
				// value, including ones with no table below.
				currentLanguage = (Lang) PlayerPrefs.GetInt("LANG");
			}

			// Every value FindLanguageBySystemLanguage can return has an entry in IDs, so a
			// missing key can only come from a stored preference.
			string[] texts = IDs [currentLanguage];

			// Example: index 4 gives the stable-connection message, as
			// InternetConnectionRequiredLocale uses, and index 12 is the last entry, the retry
			// label.
			return texts [index];
		}

		/// <summary>
		/// Unlisted system languages fall back to EN; Spanish and Portuguese map to ES and PT,
		/// never ES419 or PTBR.
		/// </summary>
		private static Lang FindLanguageBySystemLanguage() {
			// Sixteen system languages are mapped here. The MS, ES_LATAM and PT_BR tables exist in
			// IDs but are reachable only through a stored LANG value.
			switch (Application.systemLanguage){
				case SystemLanguage.English:
					return Lang.EN;
				case SystemLanguage.Russian:
					return Lang.RU;
				case SystemLanguage.German:
					return Lang.DE;
				case SystemLanguage.Spanish:
					return Lang.ES_EU;
				case SystemLanguage.Portuguese:
					return Lang.PT_EU;
				case SystemLanguage.Polish:
					return Lang.PL;
				case SystemLanguage.French:
					return Lang.FR;
				case SystemLanguage.Italian:
					return Lang.IT;
				case SystemLanguage.Turkish:
					return Lang.TR;
				// Unity reports the two Chinese scripts as separate values; the generic
				// SystemLanguage.Chinese has no case and so lands on the default branch.
				case SystemLanguage.ChineseTraditional:
					return Lang.ZH_T;
				case SystemLanguage.ChineseSimplified:
					return Lang.ZH_S;
				case SystemLanguage.Vietnamese:
					return Lang.VI;
				case SystemLanguage.Thai:
					return Lang.TH;
				case SystemLanguage.Indonesian:
					return Lang.ID;
				case SystemLanguage.Japanese:
					return Lang.JA;
				case SystemLanguage.Korean:
					return Lang.KO;
				default:
					return Lang.EN;
			}
		}

	}
}
