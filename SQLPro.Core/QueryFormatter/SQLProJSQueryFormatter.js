/*
 * Formats SQL: each clause (SELECT, FROM, WHERE, JOIN, GROUP BY, ...) starts its own line and its
 * content follows on the next lines, indented by a tab; list commas and AND/OR of a condition break
 * the line; a subquery in parentheses is indented one step further; statements are separated by a
 * blank line. Words keep the case they were typed in. Needs SQLProJSQueryFormatterUtils.js.
 */
var SQLProFormatterClauses = [
    'SELECT', 'FROM', 'WHERE', 'GROUP BY', 'ORDER BY', 'HAVING', 'LIMIT', 'OFFSET', 'UNION ALL', 'UNION',
    'INTERSECT', 'EXCEPT', 'INSERT INTO', 'VALUES', 'UPDATE', 'SET', 'DELETE FROM', 'WITH', 'RETURNING',
    'JOIN', 'INNER JOIN', 'CROSS JOIN', 'LEFT JOIN', 'LEFT OUTER JOIN', 'RIGHT JOIN', 'RIGHT OUTER JOIN',
    'FULL JOIN', 'FULL OUTER JOIN'
];

// Clauses whose content goes on the next lines; the others stand alone on their line.
var SQLProFormatterStandAloneClauses = ['UNION ALL', 'UNION', 'INTERSECT', 'EXCEPT'];

// Words after which an opening parenthesis keeps a space.
var SQLProFormatterSpacedBeforeParenthesis = [
    'IN', 'VALUES', 'AS', 'ON', 'AND', 'OR', 'NOT', 'EXISTS', 'USING', 'INTO', 'FROM', 'JOIN', 'WHERE',
    'SELECT', 'THEN', 'ELSE', 'WHEN', 'IS', 'TABLE', 'WITH', 'SET', 'ALL', 'ANY', 'SOME'
];

function SQLProFormatterContains(list, value) {
    for (var i = 0; i < list.length; i++) {
        if (list[i] === value) return true;
    }
    return false;
}

function formatQuery(input) {
    var tokens = SQLProFormatterUtils.tokenize(input || '');
    var lines = [];
    var line = '';
    var lineIndent = 0;

    var level = 0;          // indent of the clauses of the current (sub)query
    var frames = [];        // open parentheses: { subquery, level, depth }
    var depth = 0;          // open plain parentheses inside the current (sub)query
    var betweenOpen = false;
    var previous = null;    // the last token written

    function indentString(count) {
        var s = '';
        for (var i = 0; i < count; i++) s += '\t';
        return s;
    }

    function newline(indent) {
        if (line.length !== 0) lines.push(indentString(lineIndent) + line);
        line = '';
        lineIndent = indent;
    }

    function write(text, spaceBefore) {
        if (spaceBefore && line.length !== 0) line += ' ';
        line += text;
    }

    // The next token that is not whitespace, from index on, or null.
    function nextSignificant(index) {
        for (var i = index; i < tokens.length; i++) {
            if (tokens[i].type !== 'whitespace') return i;
        }
        return -1;
    }

    // The longest clause that starts at index, with the index of its last word.
    function clauseAt(index) {
        var words = [];
        var indexes = [];
        var i = index;
        while (i !== -1 && tokens[i].type === 'word' && words.length < 3) {
            words.push(tokens[i].value.toUpperCase());
            indexes.push(i);
            i = nextSignificant(i + 1);
        }

        for (var count = words.length; count > 0; count--) {
            var candidate = words.slice(0, count).join(' ');
            if (SQLProFormatterContains(SQLProFormatterClauses, candidate)) {
                var texts = [];
                for (var w = 0; w < count; w++) texts.push(tokens[indexes[w]].value);
                return { name: candidate, text: texts.join(' '), last: indexes[count - 1] };
            }
        }
        return null;
    }

    function spaceBefore(token) {
        if (previous === null) return false;
        var value = token.value;
        if (value === ',' || value === ';' || value === ')' || value === '.' || value === '::') return false;
        if (previous.value === '(' || previous.value === '.' || previous.value === '::') return false;
        if (value === '(' && previous.type === 'word' &&
            !SQLProFormatterContains(SQLProFormatterSpacedBeforeParenthesis, previous.value.toUpperCase())) return false;
        return true;
    }

    for (var index = 0; index < tokens.length; index++) {
        var token = tokens[index];
        var upper = token.value.toUpperCase();

        if (token.type === 'whitespace') continue;

        if (token.type === 'word' && (previous === null || previous.value !== '.')) {
            var clause = clauseAt(index);
            if (clause !== null) {
                newline(level);
                write(clause.text, false);
                if (SQLProFormatterContains(SQLProFormatterStandAloneClauses, clause.name)) newline(level);
                else newline(level + 1);
                previous = tokens[clause.last];
                index = clause.last;
                continue;
            }
        }

        if (token.type === 'comment') {
            write(token.value, spaceBefore(token));
            previous = token;
            if (token.value.charAt(0) === '-') newline(lineIndent);
            continue;
        }

        if (token.value === '(') {
            var after = nextSignificant(index + 1);
            var isSubquery = after !== -1 && tokens[after].type === 'word' &&
                (tokens[after].value.toUpperCase() === 'SELECT' || tokens[after].value.toUpperCase() === 'WITH');
            write('(', spaceBefore(token));
            frames.push({ subquery: isSubquery, level: level, depth: depth, indent: lineIndent });
            if (isSubquery) {
                level = lineIndent + 1;
                depth = 0;
            } else {
                depth++;
            }
            previous = token;
            continue;
        }

        if (token.value === ')') {
            var frame = frames.pop();
            if (frame && frame.subquery) {
                newline(frame.indent);
                level = frame.level;
                depth = frame.depth;
            } else if (frame) {
                depth = frame.depth;
            }
            write(')', false);
            previous = token;
            continue;
        }

        if (token.value === ';') {
            write(';', false);
            newline(0);
            if (lines.length !== 0 && nextSignificant(index + 1) !== -1) lines.push('');
            level = 0;
            depth = 0;
            frames = [];
            betweenOpen = false;
            previous = null;
            continue;
        }

        if (token.value === ',' && depth === 0) {
            write(',', false);
            newline(level + 1);
            previous = token;
            continue;
        }

        if (token.type === 'word' && upper === 'BETWEEN') betweenOpen = true;

        if (token.type === 'word' && depth === 0 && (upper === 'AND' || upper === 'OR') && previous !== null) {
            if (upper === 'AND' && betweenOpen) {
                betweenOpen = false;
            } else {
                newline(level + 1);
            }
        }

        write(token.value, spaceBefore(token));
        previous = token;
    }

    newline(0);
    return lines.join('\n');
}
