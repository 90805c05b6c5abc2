/*
 * Holds a table of UI and tutorial strings, each keyed by an ID with one text per supported
 * language, and returns the text for the active language. The string overload of Init maps a name
 * to a language and calls the enum overload. That overload records the language, loads a font
 * named after it from Resources and fills the table, and it does this only once, so later Init
 * calls change nothing. GetString reads the table using the active language, which
 * SetActiveLanguage can change afterwards without reloading the font. The table is empty until
 * Init runs, so any GetString call before that returns the fallback text.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LanguageManager
{
    /// <summary>
    /// The values serve as dictionary keys inside each text entry and, through ToString, as the
    /// font resource name, so renaming a member changes which font asset is loaded.
    /// </summary>
    public enum SupportedLanguage
    {
	English=0,
	Spanish,
        Russian,
        Chinese,
	/// <summary>
	/// Counts the real languages above it (4) and has no text of its own. AddString stores nothing
	/// under it, so if it becomes the active language, GetString throws whenever the key is found.
	/// </summary>
	NumberOfLanguages
    }

    /// <summary>
    /// Defaults to English (0) until Init or SetActiveLanguage sets it.
    /// </summary>
    private SupportedLanguage mLanguage;
    /// <summary>
    /// Set by the first Init call and never cleared, so the table and the font are built at most
    /// once per instance.
    /// </summary>
    private bool mInitialized = false;
    /// <summary>
    /// Stays null if no Font asset exists at the path loaded in Init.
    /// </summary>
    private Font mFont = null;
    
    public LanguageManager()
    {
    }

    /// <summary>
    /// Matching is case-sensitive. "spanish" and "russian" must match exactly, while any text
    /// containing "chinese" (for example "simplified chinese") selects Chinese. Everything else,
    /// including "Spanish" with a capital letter or an empty string, falls back to English. The
    /// argument must not be null, because a null reaches the IndexOf call of the Chinese check.
    /// </summary>
    public void Init(string _language)
    {
        if (_language == "spanish")
        {
            Init(SupportedLanguage.Spanish);
        }
        else if (_language == "russian")
        {
            Init(SupportedLanguage.Russian);
        }
        else if (_language.IndexOf("chinese") != -1)
        {
            Init(SupportedLanguage.Chinese);
        }
        else
        {
            Init(SupportedLanguage.English);
        }
    }

    /// <summary>
    /// Only the first call has any effect. To switch language afterwards use SetActiveLanguage,
    /// which leaves the font loaded here in place.
    /// </summary>
    public void Init(SupportedLanguage _language = SupportedLanguage.English)
    {
        // Returning here also keeps the AddString calls below from running again; a second run
        // would log every key as repeated and keep the old entries.
        if (mInitialized)
        {
            return;
        }

        mLanguage = _language;
        // The resource path is built from the enum name, so Russian loads "Fonts/Russian". The as
        // cast yields null when the asset is missing or is not a Font.
        mFont = Resources.Load("Fonts/" + _language.ToString()) as Font;

	// Set before the table is filled; nothing below reads it, it only blocks later calls.
	mInitialized = true;

	// Arguments follow the order English, Spanish, Russian, Chinese, the parameter order of
	// AddString. A swap here stores text under the wrong language without any error.
	AddString("ID_PLAY", "Play", "Jugar", "Играть", "播放");
	AddString("ID_PLAY_MODE", "Playmode", "Memoria","Воспроизведение", "播放模式");
	AddString("ID_OPTIONS", "Options", "Opciones", "Опции", "选项");
	AddString("ID_CREDITS", "Credits", "Créditos", "Авторы", "积分");
	AddString("ID_BACK", "Back", "Volver", "Назад", "返回");
	AddString("ID_QUIT", "QUIT", "SALIR", "ВЫХОД", "退出");
	AddString("ID_PAUSE_MENU", "MENU PAUSE", "MENÚ PAUSA", "МЕНЮ ПАУЗЫ", "暂停菜单");
	AddString("ID_END_LEVEL", "END LEVEL", "FIN DE NIVEL", "ЗАВЕРШИТЬ УРОВЕНЬ", "结束关卡");
	AddString("ID_MAIN_MENU", "Main menu", "Menú principal", "Главное меню", "主菜单");
	AddString("ID_RESTART_GAME", "Restart game", "Reintentar nivel", "Начать заново", "重新开始游戏");
	AddString("ID_COMPLETED", "Level completed", "Nivel completado", "Уровень пройден", "完成关卡");
	AddString("ID_WELLDONE", "- well done -", " bien hecho ", "- отлично -", "- 做得好 - ");
	AddString("ID_RESUME_GAME", "Resume game", "Volver al juego", "Продолжить игру", "恢复游戏");
	AddString("ID_PRESS", "Click anywhere to keep trying", "Haz click para reintentarlo", "Нажмите в любом месте, чтобы продолжить", "点击任何地方继续努力 ");
    AddString("ID_WRONG", "Something is wrong", "Algo está mal", "Что-то не правильно", "有错误");
	AddString("ID_SKIP_LEVEL", "Skip level", "Saltar nivel", "Пропустить уровень", "跳过关卡");
	AddString("ID_NEXT_LEVEL", "Next level", "Siguiente nivel", "Следующий уровень", "新的关卡");
	AddString("ID_LOADING", "Loading", "Cargando", "Загрузка", "正在加载");

	// Each level has two keys: suffix _1 holds the level number label and suffix _2 holds the
	// level's name, for levels 1 to 25.
	AddString("ID_LEVEL_TITLE_1_1", "Level One", "Nivel Uno", "Уровень один", "第一关");
	AddString("ID_LEVEL_TITLE_1_2", "The first Spark", "El primer Destello", "Первая искра", "第一个火花");
	AddString("ID_LEVEL_TITLE_2_1", "Level Two", "Nivel Dos", "Уровень два", "第二关");
	AddString("ID_LEVEL_TITLE_2_2", "My memory is my home", "Mi memoria es mi casa", "Память – мой дом", "记忆是我家");
	AddString("ID_LEVEL_TITLE_3_1", "Level Three", "Nivel tres", "Уровень три", "第三关");
	AddString("ID_LEVEL_TITLE_3_2", "All movement is not forward", "El movimiento no es solo hacia delante", "Движение не ведет вперед", "所有的动向不是向前");
	AddString("ID_LEVEL_TITLE_4_1", "Level Four", "Nivel Cuatro", "Уровень четыре", "第四关");
	AddString("ID_LEVEL_TITLE_4_2", "Im not a number", "No soy un número", "Я – не номер", "我不是数字");
	AddString("ID_LEVEL_TITLE_5_1", "Level Five", "Nivel Cinco", "Уровень пять", "第五级");
	AddString("ID_LEVEL_TITLE_5_2", "Road to Cognition", "Camino al conocimiento", "Путь познания", "认知之路");
	AddString("ID_LEVEL_TITLE_6_1", "Level six", "Nivel seis", "Уровень шесть", "第六关");
	AddString("ID_LEVEL_TITLE_6_2", "My voice has no soul", "Mi voz no tiene alma", "Мой голос без души", "我的声音没有灵魂");
	AddString("ID_LEVEL_TITLE_7_1", "Level seven", "Nivel siete", "Уровень семь", "第七关");
	AddString("ID_LEVEL_TITLE_7_2", "Binary landscape", "Paisaje binario", "Двоичный пейзаж", "二进制景观");
	AddString("ID_LEVEL_TITLE_8_1", "Level Eight", "Nivel Ocho", "Уровень восемь", "第八关");
	AddString("ID_LEVEL_TITLE_8_2", "Beyond myself", "Más allá de mi mismo", "За пределами себя", "超越自己");
	AddString("ID_LEVEL_TITLE_9_1", "Level nine", "Nivel nueve", "Уровень девять", "第九关");
	AddString("ID_LEVEL_TITLE_9_2", "Unknown territory", "Territorio desconocido", "Неизведанная территория", "未知的领域");
	AddString("ID_LEVEL_TITLE_10_1", "Level ten", "Nivel Diez", "Уровень десять", "第十关");
	AddString("ID_LEVEL_TITLE_10_2", "Through the code", "A través del código", "Сквозь код", "通过代码");
	AddString("ID_LEVEL_TITLE_11_1", "Level eleven", "Nivel once", "Уровень одиннадцать", "第十一关");
	AddString("ID_LEVEL_TITLE_11_2", "Mitosis", "Mitosis", "Непрямое деление", "有丝分裂");
	AddString("ID_LEVEL_TITLE_12_1", "Level twelve", "Nivel doce", "Уровень двенадцать", "第十二关");
	AddString("ID_LEVEL_TITLE_12_2", "Understanding evolution", "Entendiendo la evolución", "Понимание эволюции", "智力革命");
	AddString("ID_LEVEL_TITLE_13_1", "Level Thirteen", "Nivel trece", "Уровень тринадцать", "第十三关");
	AddString("ID_LEVEL_TITLE_13_2", "The dream of Platon", "El sueño de Platón", "Мечта Платона", "柏拉图之梦");
	AddString("ID_LEVEL_TITLE_14_1", "Level Fourteen", "Nivel catorce", "Уровень четырнадцать", "第十四关");
	AddString("ID_LEVEL_TITLE_14_2", "Quadrant", "Sector", "Квадрант", "象限");
	AddString("ID_LEVEL_TITLE_15_1", "Level fifteen", "Nivel quince", "Уровень пятнадцать", "第十五关");
	AddString("ID_LEVEL_TITLE_15_2", "Fighting the mirror", "La lucha contra el espejo", "Бой с тенью", "镜子战斗");
	AddString("ID_LEVEL_TITLE_16_1", "Level sixteen", "Nivel dieciséis", "Уровень шестнадцать", "第十六关");
	AddString("ID_LEVEL_TITLE_16_2", "Message in a molecule", "Mensaje en una molécula", "Сообщение в молекуле", "一个分子中的消息");
	AddString("ID_LEVEL_TITLE_17_1", "Level seventeen", "Nivel diecisiete", "Уровень семнадцать", "第十七关");
	AddString("ID_LEVEL_TITLE_17_2", "Restart", "Reinicio", "Перезапуск", "重新开始");
	AddString("ID_LEVEL_TITLE_18_1", "Level eighteen", "Nivel dieciocho", "Уровень восемнадцать", "第十八关");
	AddString("ID_LEVEL_TITLE_18_2", "Threads of light", "Hilos de luz", "Нити света", "光的主题");
	AddString("ID_LEVEL_TITLE_19_1", "Level nineteen", "Nivel diecinueve", "Уровень девятнадцать", "第十九关");
	AddString("ID_LEVEL_TITLE_19_2", "Do Human dream with electric circuits?", "¿Sueñan los humanos con circuitos eléctricos?", "Снятся ли человеку электрические цепи?", "人类是如何想出电子电路的？");
	AddString("ID_LEVEL_TITLE_20_1", "Level twenty", "Nivel veinte", "Уровень двадцать", "第二十关");
	AddString("ID_LEVEL_TITLE_20_2", "Delusions in the kernel", "Ilusiones en el núcleo", "Иллюзии в ядре", "内核的妄想");
	AddString("ID_LEVEL_TITLE_21_1", "Level twentyone", "Nivel veintiuno", "Уровень двадцать один", "第二十一关");
	AddString("ID_LEVEL_TITLE_21_2", "Building horizons", "Construyendo horizontes", "Строя горизонты", "构建视野");
	AddString("ID_LEVEL_TITLE_22_1", "Level twentytwo", "Nivel veintidós", "Уровень двадцать два", "第二十二关");
	AddString("ID_LEVEL_TITLE_22_2", "Finding me", "Encontrándome", "В поисках меня", "寻找我");
	AddString("ID_LEVEL_TITLE_23_1", "Level twentythree", "Nivel veintitrés", "Уровень двадцать три", "第二十三关");
	AddString("ID_LEVEL_TITLE_23_2", "You and me", "Tú y yo", "Ты и я", "我和你");
	AddString("ID_LEVEL_TITLE_24_1", "Level twentyfour", "Nivel veinticuatro", "Уровень двадцать четыре", "第二十四关");
	AddString("ID_LEVEL_TITLE_24_2", "Ascension", "Ascensión", "Вознесение", "上升");
	AddString("ID_LEVEL_TITLE_25_1", "Level twentyfive", "Nivel veinticinco", "Уровень двадцать пять", "第二十五关");
	AddString("ID_LEVEL_TITLE_25_2", "Revelation", "Revelación", "Откровение", "启示");

	// Tutorial texts use Unity rich-text color tags and \n line breaks, so they show as written
	// only where the text component renders rich text.
	AddString("ID_TUTORIAL_1_1_1", "Press play to enter <color=Yellow>playmode</color> and listen to the music you will have to rebuild",
		"Haz click en el Play para entrar en la <color=Yellow>memoria</color> y escuchar la música que tienes que reconstruir",
		"Нажмите кнопку проигрывания, чтобы перейти в режим <color=Yellow>воспроизведения</color> и прослушать трек, который нужно собрать",
		"点击播放键进入播放模式，听需要重编的曲子");
	AddString("ID_TUTORIAL_1_1_5", "You can slide and move through the music in the <color=red>playmode</color>",
		"Puedes avanzar y retroceder en la música mientras estás en la <color=red>memoria</color>",
		"В режиме <color=red>воспроизведения</color> вы можете свободно перемещаться по музыкальному треку",
		"在播放模式下，可以滑动和移动音乐进度。");
	AddString("ID_TUTORIAL_1_1_6", "Click > hold > and go back and forth through the music",
		"Haz click, y sin soltar, ve a la izquierda o derecha para avanzar o retroceder",
		"Нажмите > пауза > и перемещайтесь назад и вперед по треку",
		"点击 > 按住 > 反复听你编的曲子");
	AddString("ID_TUTORIAL_1_2_1", "Click the <color=fuchsia>musical circles</color> to listen the music fragments",
		"Haz click en los <color=fuchsia>círculos musicales</color> para escuchar los trozos de música",
		"Нажимайте на музыкальные элементы, чтобы прослушивать фрагменты мелодии",
		"点击音乐圈，聆听音乐片段。");
	AddString("ID_TUTORIAL_1_2_4",
		"<Each <color=fuchsia>musical circle</color> is a different part of the song>",
		"<Cada <color=fuchsia>círculo musical</color> es un trozo de la canción que tienes que reconstruir>",
		"<Каждый музыкальный элемент представляет собой отдельную часть трека>",
		"<每个音乐圈都是曲子不同的部分>");
	AddString("ID_TUTORIAL_1_3_1",
		"<you must build up the music in the same way as the <color=red>playmode</color>>",
		"<Debes construir la canción igual que la que escuchas en la <color=red>memoria</color>>",
		"<вы должны собрать такую же мелодию, какая звучит в режиме воспроизведения>",
		"<必须以播放模式相同的方式来编曲>");
	AddString("ID_TUTORIAL_1_3_2", "Place the <color=fuchsia>musical circles</color> in the containers",
		"Coloca los <color=fuchsia>círculos musicales</color> en los huecos que hay en el circuito",
		"Разместите музыкальные элементы в узлах цепи",
		"将音乐圈放在容器中");
	AddString("ID_TUTORIAL_1_4_4", "Push play in the circuit to check if you have composed the music correctly",
		"Dale al play en el circuito para comprobar si has compuesto la música correctamente",
		"Включите воспроизведение в цепи, чтобы проверить, правильно ли составлена мелодия",
		"点击电路中的播放按钮，检查是否已经正确地编好曲子");
	AddString("ID_TUTORIAL_1_4_5", "Press and hold a blank part of the screen \n while the circuit is playing music to enter <color=red>Turbo mode</color>",
		"Presiona sin soltar en cualquier parte de la pantalla\n mientras suena la música para entrar en modo <color=red>turbo</color>",
		"При воспроизведении мелодии щелкните на свободной \n части экрана и не отпускайте кнопку мыши, чтобы войти в режим Турбо",
		"当电路播放音乐时，单击并按住屏幕的空白部分，进入混音模式");
	AddString("ID_TUTORIAL_2_1_1", "Click to select a <color=red>music layer</color>",
		"Haz click para seleccionar una de las diferentes <color=red>capas de la música</color>",
		"Нажмите, чтобы выбрать слой трека",
		"单击以选择一个音乐层");
	AddString("ID_TUTORIAL_2_1_2", "<you will only hear your selected <color=red>music layer</color>>",
		"Solo escucharás la <color=red>capa</color> que has seleccionado",
		"<вы сможете слышать только выбранный слой трека>",
		"<你只会听到所选择的音乐层>");
	AddString("ID_TUTORIAL_2_1_3", "<The white color is the sum of all <color=red>music layers</color>>",
		"<La capa de color blanco es la suma de todas las <color=red>capas musicales</color>>",
		"Белый цвет является суммой всех слоев трека>",
		"<白色是所有音乐层的合成>");
	AddString("ID_TUTORIAL_2_1_5", "The colors on the <color=fuchsia>musical circles</color> represent a group of similar instruments",
		"Cada color representa un grupo de instrumentos similar",
		"Цвета музыкальных элементов представляют группы схожих инструментов",
		"音乐圈的颜色代表一组类似的乐器");
	AddString("ID_TUTORIAL_2_1_8", "we call this <color=red>music layer</color>",
		"A esto lo llamamos <color=red>capa musical</color>",
		"мы называем это слоем трека",
		"我们称这种为音乐层");
	AddString("ID_TUTORIAL_6_1_1", "Click this <color=cyan>hint</color> button \n and the misplaced <color=fuchsia>musical circles</color> \n will be marked",
		"Haz click en el comodín y se marcarán las piezas que estén mal colocadas",
		"Нажмите эту кнопку подсказки, \n чтобы выделить неправильно размещенные музыкальные элементы",
		"单击此按钮，会标记出放错位置的音乐圈");
	AddString("ID_TUTORIAL_7_1_1", "Click this <color=cyan>hint</color> button \n and a <color=fuchsia>musical circle</color> will be placed in its correct position",
		"Haz click en el comodín y se colocará un <color=fuchsia>círculo musical</color>  en su posición correcta",
		"Нажмите эту кнопку подсказки, \n чтобы поместить музыкальный элемент в правильный узел",
		"单击此提示按钮，音乐圈将被放置在正确的位置");
	AddString("ID_TUTORIAL_9_1_1", "Press and hold the <color=fuchsia>musical circle</color> \nto set the loop value",
		"Haz click en el <color=fuchsia>círculo musical</color> y sin soltar\n elige un número de loop",
		"Нажмите и удерживайте музыкальный элемент, \n чтобы выбрать количество его повторений",
		"单击并按住音乐圈来设置循环值");
	AddString("ID_TUTORIAL_9_1_6", "Sometimes <color=fuchsia>musical circles</color> \nmust repeat itself a certain number of times \nto match your circuit to the <color=white>playmode</color>",
		" Algunas veces los <color=fuchsia>círculos musicales</color>\n deben repetirse varias veces seguidas\n para ser iguales a lo que escuchas en la <color=white>memoria</color>",
		"Иногда музыкальные элементы должны \n повториться определенное число раз,\n чтобы цепь соответствовала воспроизведенной мелодии",
		"有时音乐圈要重复一定的次数，你的电路才会匹配到播放模式");
	AddString("ID_TUTORIAL_14_1_1", "Click the <color=red>switcher</color> to select which path the energy will follow",
		"Haz click en el <color=red>interruptor</color>, para seleccionar que camino seguirá la energía",
		"Нажмите переключатель, чтобы выбрать, каким путем будет следовать энергия",
		"点击切换器，选择能量将通过的路径");
	AddString("ID_TUTORIAL_14_1_3", "Remember that there is only one correct way>it must match the <color=white>playmode</color> exactly",
		"Recuerda que solo hay una manera correcta de reconstruir la música, debe sonar exactamente igual que la <color=white>memoria</color>",
		"<Помните, что существует только одно правильное решение>цепь должна в точности соответствовать мелодии в режиме воспроизведения>",
		"<记住，只有一个正确的路径>它必须完全匹配播放模式>");
	AddString("ID_TUTORIAL_17_1", "Press and hold the <color=red>looper</color> \nto select the loop value \nfor this group of<color=fuchsia>musical circles</color>",
		" Haz click y sin soltar el <color=red>loop de secuencia</color> \n asignale un valor a este \n grupo de <color=fuchsia>círculos musicales</color>",
		"Нажмите и удерживайте повторитель, \nчтобы выбрать количество повторений \nдля этой группы музыкальных элементов",
		"单击并按住循环播放，选择这组音乐圈的循环值");

	AddString("ID_THANKYOU", "Thank you for playing", "Gracias por jugar", "Благодарим вам за то, что прошли игру", "感谢你玩我们的游戏");
	AddString("ID_WEHOPE", "We hope you enjoyed Circuits", "Esperamos que hayas disfrutado de Circuits", "Надеемся, вам понравилась Circuits", "我们希望你喜欢 Circuits ");
	AddString("ID_WESINCERELY", "we sincerely appreciate your support", "Agradecemos enormemente tu apoyo", "мы очень ценим вашу поддержку", "我们衷心感谢你的支持 ");
	// Each translation of this text uses two \n sequences, splitting it into three lines.
	AddString("ID_WEAREA", "We are a very little indie videogame company\nand we need your help to keep making games\nwe will be very thankfully if you help us spread the word",
		"Somos una empresa pequeña e indie\ny necesitamos tu ayuda para seguir haciendo juegos\nagradeceríamos mucho si nos ayudas a correr la voz",
    "Мы являемся очень небольшим инди-разработчиком игр,\nи чтобы мы и дальше могли продолжать создавать игры, нам нужна ваша помощь\nмы были бы очень благодарны, если бы вы рассказали о нас другим людям",
		"我们是一家很小的独立视频游戏公司，\n我们需要你的帮助来维持游戏制作。\n如果你能帮助我们传播这个游戏，我们将非常感激。");
    }

    /// <summary>
    /// One localized string: a map from language to text, filled by the outer AddString with one
    /// entry for each of the four real languages.
    /// </summary>
    class TextEntry
    {
        /// <summary>
        /// Public so the outer class can index it directly in GetString. Dictionary.Add throws on a
        /// repeated language, so each language can be added only once per entry.
        /// </summary>
        public Dictionary<SupportedLanguage, string> mTextEntries = new Dictionary<SupportedLanguage, string>();

        public TextEntry(){}
        public void AddString(SupportedLanguage _language, string _text)
        {
            mTextEntries.Add(_language,_text);
        }
    }

    /// <summary>
    /// Registers a key with its four texts. A repeated key is logged and ignored, so the first
    /// registration wins. Russian and Chinese default to empty strings, so a key added with only
    /// English and Spanish returns "" in those languages rather than the fallback text.
    /// </summary>
    private void AddString(string _id, string _english, string _spanish, string _russian="", string _chinese="")
    {
        if (mLanguageEntries.ContainsKey(_id))
        {
            Debug.Log("La key " + _id + " esta repetida! " + _english);
            return;
        }

        // A new entry is built for each key so no two keys share a text map.
        TextEntry entry = new TextEntry();
        entry.AddString(SupportedLanguage.English, _english);
        entry.AddString(SupportedLanguage.Spanish, _spanish);
        // Empty defaults are stored as they are; nothing substitutes the English text for them.
        entry.AddString(SupportedLanguage.Russian, _russian);
        entry.AddString(SupportedLanguage.Chinese, _chinese);
        mLanguageEntries.Add(_id, entry);
    }

    /// <summary>
    /// Created by the field initializer at construction, so AddString and the lookups can use it
    /// during and before Init without a null check.
    /// </summary>
    private Dictionary<string, TextEntry> mLanguageEntries = new Dictionary<string, TextEntry>();

    /// <summary>
    /// Lets callers test a key before calling GetString, which otherwise logs a message and returns
    /// "invalid_key" for an unknown key.
    /// </summary>
    public bool ExistsID(string _id)
    {
        return mLanguageEntries.ContainsKey(_id);
    }

    /// <summary>
    /// Returns the text for the active language. An unknown key is logged and yields the literal
    /// "invalid_key", so a missing key shows that text on screen instead of throwing.
    /// </summary>
    public string GetString(string _id)
    {
        if (!mLanguageEntries.ContainsKey(_id))
        {
            Debug.Log("key <" + _id + "> no encontrada!");
            return "invalid_key";
        }
        // This lookup finds a text for English, Spanish, Russian and Chinese in every entry, but
        // throws KeyNotFoundException when the active language is NumberOfLanguages.
        return (mLanguageEntries[_id].mTextEntries[mLanguage]);
    }

    /// <summary>
    /// Changes which text GetString returns from now on. Nothing here rejects NumberOfLanguages,
    /// and the font loaded by Init stays unchanged.
    /// </summary>
    public void SetActiveLanguage(SupportedLanguage _language)
    {
	mLanguage = _language;
    }
    /// <summary>
    /// Reports the language GetString uses, which can differ from the language whose font GetFont
    /// returns.
    /// </summary>
    public SupportedLanguage GetActiveLanguage()
    {
	return mLanguage;
    }

    /// <summary>
    /// Returns the font for the language first passed to Init, not the current one, or null if none
    /// was found.
    /// </summary>
    public Font GetFont()
    {
        return mFont;
    }

}
